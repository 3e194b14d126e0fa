/*
 * Pairs one DiSEqC switch position with the id of the satellite assigned to it, for display in a
 * list of switch positions. The view model uses -1 as the id for a position with no satellite.
 * Only a real change of SatelliteId raises PropertyChanged, and the view model listens for it to
 * rewrite the antenna's LNBs.
 */
namespace TvApp
{
    using WELTETIX.TV.Helper;

    public class DiseqcInfo : System.ComponentModel.INotifyPropertyChanged
    {
        private DiseqcPositionInfo m_DiseqcPositionInfo;

        private int m_SatelliteId;

        public DiseqcInfo(DiseqcPositionInfo diseqcPositionInfo, int satelliteId)
        {
            m_DiseqcPositionInfo = diseqcPositionInfo;
            m_SatelliteId = satelliteId;
        }

        public string DisplayName
        {
            get
            {
                // Adds a fixed DiSEqC prefix to the position's own display name.
                return string.Format("DiSEqC  {0}", m_DiseqcPositionInfo.DisplayName);
            }
        }

		public DiseqcPositionInfo DiseqcPositionInfo
		{
			get
			{
				return m_DiseqcPositionInfo;
			}
			set 
			{
				m_DiseqcPositionInfo = value; 
			}
		} // DiseqcPositionInfo



        public int SatelliteId
        {
            get
            {
                return m_SatelliteId;
            }
            set
            {
                // Assigning the id it already holds raises nothing, so the listener does not
                // rewrite or save LNBs for a no-op.
                if (m_SatelliteId != value)
                {
                    m_SatelliteId = value;
                    OnPropertyChanged("SatelliteId");
                }
            }
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        #region Implementation of INotifyPropertyChanged
        private void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion


        public override string ToString()
        {
            // Gives the position name followed by the raw id, so an unassigned position ends in
            // -1.
            return string.Format("{0} {1}", m_DiseqcPositionInfo.DisplayName, m_SatelliteId);
        }

    }
}
