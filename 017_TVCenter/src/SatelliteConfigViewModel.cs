/*
 * Backs a satellite-antenna settings screen. It holds the satellite antennas, the selected
 * antenna's DiSEqC positions as DiseqcInfo rows, and the satellites the user can pick from.
 * Selecting an antenna rebuilds the rows through LoadDiseqc, which subscribes OnDiseqcChanged to
 * each row. A satellite change in any row runs UpdateLNBs to add, retarget or remove the antenna's
 * LNBs and saves that antenna straight away. VisibleSatellites is filled lazily from the region
 * setting, and LoadDiseqc may insert extra satellites so that existing assignments stay listed.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Linq;

using WELTETIX.Translation;
using WELTETIX.TV.Configuration;
using WELTETIX.TV.Helper;
using WELTETIX.WPFCore;

namespace TvApp
{
    public class SatelliteConfigViewModel : ViewModel
    {
        private IAntenna m_Antenna = null;

        private ObservableCollection<IAntenna> m_Antennas = new ObservableCollection<IAntenna>();
        private ObservableCollection<DiseqcInfo> m_DiseqcInfos = new ObservableCollection<DiseqcInfo>();

        private ObservableCollection<SatelliteInfo> m_VisibleSatellites = null;

        public SatelliteConfigViewModel()
            : this(null)
        {
        }

        /// <summary>
        /// Copies the antennas and selects the first, which loads its rows; null or empty input
        /// leaves no antenna selected and both lists empty.
        /// </summary>
        public SatelliteConfigViewModel(IList<IAntenna> satAntennas)
        {
            NeedUpdate = false;

            m_Antennas.Clear();

            if (satAntennas != null && satAntennas.Count > 0)
            {
                foreach (var antenna in satAntennas)
                {
                    m_Antennas.Add(antenna);
                }
                Antenna = satAntennas[0];
            }
        }

        public IAntenna Antenna 
        {
            get
            {
                return m_Antenna;
            }
            set
            {
                // Null is allowed to deselect, while a non-satellite antenna is rejected before
                // any state changes.
                if (value != null && value.Type != Interop.TaldeVel._AntennaType.ANT_TYPE_SATELLITE)
                {
                    throw new ArgumentException("Antenna must be of type satellite.");
                }

                // Reselecting the same antenna neither rebuilds the rows nor notifies.
                if (m_Antenna == value)
                    return;

                // The previous antenna's rows are removed first, so the collection only ever holds
                // rows for the current antenna.
                if (m_Antenna != null)
                {
                    m_DiseqcInfos.Clear();
                }

                m_Antenna = value;

                if (m_Antenna != null)
                {
                    LoadDiseqc(m_Antenna, m_DiseqcInfos);
                }

                OnPropertyChanged("Antenna");
            }
        }

        public ObservableCollection<IAntenna> Antennas 
        { 
            get
            {
                return m_Antennas;
            }
        }

        public ObservableCollection<DiseqcInfo> DiseqcInfos
        {
            get
            {
                return m_DiseqcInfos;
            }
        }

        public IList<SatelliteInfo> VisibleSatellites
        {
            get
            {
                // The field is assigned before loading because LoadVisibleSatellites does nothing
                // while it is null.
                if (m_VisibleSatellites == null)
                {
                    m_VisibleSatellites = new ObservableCollection<SatelliteInfo>();
                    LoadVisibleSatellites();
                }
                return m_VisibleSatellites;
            }
        }

        /// <summary>
        /// Builds throwaway rows for every antenna and counts the assigned ones; two antennas with
        /// 2 and 1 assigned positions give 3. Like any LoadDiseqc call, it can insert satellites
        /// into VisibleSatellites.
        /// </summary>
        public int NumberOfAssignedSatellites
        {
            get
            {
                int counter = 0;
                ObservableCollection<DiseqcInfo> diseqcsInfos;
                foreach (var antenna in m_Antennas)
                {
                    diseqcsInfos = new ObservableCollection<DiseqcInfo>();
                    LoadDiseqc(antenna, diseqcsInfos);
                    foreach (var info in diseqcsInfos)
                    {
                        if (info.SatelliteId != -1)
                            counter++;
                    }
                }
                return counter;
            }
            
        }

        public void SaveAntennas()
        {
            // Deselecting clears the current antenna's rows.
            Antenna = null;

            if (NeedUpdate)
            {
                var config_manager = ConfigurationManager.Global;

                foreach (var antenna in m_Antennas)
                {
                    config_manager.AntennaUpdate(antenna);
                }
            }
        }

        /// <summary>
        /// If VisibleSatellites has never been read, the reload does nothing; the selected
        /// antenna's rows are then rebuilt from its LNBs.
        /// </summary>
        public void RefreshData()
        {
            LoadVisibleSatellites();

            if (m_Antenna != null)
            {
                m_DiseqcInfos.Clear();
                LoadDiseqc(m_Antenna, m_DiseqcInfos);
            }
        }

        private bool NeedUpdate
        {
            get;
            set;
        }

        /// <summary>
        /// Adds exactly one row per position in AntennaHelper.DiseqcPositionInfos. A position takes
        /// the satellite of the first LNB with its DiSEqC id whose satellite is visible or known to
        /// AntennaHelper.
        /// </summary>
        private void LoadDiseqc(IAntenna antenna, ObservableCollection<DiseqcInfo> diseqcInfos)
        {
            foreach (var diseqc_position_info in AntennaHelper.DiseqcPositionInfos)
            {
                DiseqcInfo di = null;

                foreach (Lnb lnb in antenna.Lnbs)
                {
                    if (lnb.DiseqcId == diseqc_position_info.Id)
                    {
                        if (IsSatelliteVisible(lnb.SatelliteId))
                        {
                            di = new DiseqcInfo(diseqc_position_info, lnb.SatelliteId);
                            break;
                        }
                        else
                        {
                            // A satellite missing from the region list goes in at index 1, just
                            // after the "no satellite" entry at index 0. The list is already
                            // loaded here because IsSatelliteVisible read it.
                            var si = AntennaHelper.GetSatelliteInfoFromId(lnb.SatelliteId);

                            if (si != null)
                            {
                                VisibleSatellites.Insert(1, si.Value);

                                // Add anyway else we loose the association
                                di = new DiseqcInfo(diseqc_position_info, lnb.SatelliteId);
                                break;
                            }
                        }
                    }
                }
                // No usable LNB for this position, so the row starts unassigned.
                if (di == null)
                {
                    di = new DiseqcInfo(diseqc_position_info, -1);
                }

                // Every row gets the handler, including the ones built only for counting.
                di.PropertyChanged +=new PropertyChangedEventHandler(OnDiseqcChanged);
                diseqcInfos.Add(di);
            }
        }

        private void OnDiseqcChanged(Object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "SatelliteId")
            {
                // All current rows are applied to the selected antenna, whichever row raised the
                // event. The name is refreshed and the antenna saved only when something changed.
                if (UpdateLNBs(m_Antenna, m_DiseqcInfos))
                {
                    AntennaHelper.UpdateDisplayName(m_Antenna);

                    ConfigurationManager.Global.AntennaUpdate(m_Antenna);
                }
            }
        }

        /// <summary>
        /// Update the antenna ILnbs accordding to the diseqcInfos.
        /// </summary>
        /// <param name="antenna">The antenna to be updated</param>
        /// <param name="diseqcInfos">The diseqcInfos used to update or create Lnbs of the antenna.</param>
        /// <returns>Tells if there is something to save to DB.</returns>
        private bool UpdateLNBs(IAntenna antenna, ObservableCollection<DiseqcInfo> diseqcInfos)
        {
            bool needSave = false;
            foreach (var di in diseqcInfos)
            {
                // Example: if this row holds 7 and the LNB holds 5, the LNB is set to 7. With no
                // LNB, a new Lnb(antenna id, 7, position id) is added. If the row holds -1, an
                // existing LNB is removed.
                ILnb lnb = FindLnb(antenna, di.DiseqcPositionInfo.Id);

                if (di.SatelliteId == -1)
                {
                    // Satellite has been deleted from list, delete the Lnb from the antenna
                    if (lnb != null)
                    {
                        antenna.Lnbs.Remove(lnb);
                        needSave = true;
                    }
                }
                else if (lnb != null)
                {
                    // Just update the satelliteId
                    if (lnb.SatelliteId != di.SatelliteId)
                    {
                        lnb.SatelliteId = di.SatelliteId;
                        needSave = true;
                    }
                }
                else
                {
                    // Create a new Lnb
                    antenna.Lnbs.Add(new Lnb(antenna.Id, di.SatelliteId, di.DiseqcPositionInfo.Id));
                    needSave = true;
                }
            }

            return needSave;
        }

        /// <summary>
        /// Contents are replaced in place, so anything bound to the collection keeps the same
        /// instance. Clearing also drops satellites that LoadDiseqc inserted.
        /// </summary>
        private void LoadVisibleSatellites()
        {
            if (m_VisibleSatellites != null)
            {
                var region_info = new RegionInfo(App.Current.SettingsBag.RegionCode);

                var list = AntennaHelper.GetSatellitesInfos(region_info);
                m_VisibleSatellites.Clear();
                // Index 0 is a placeholder built only from localized text, so it can be picked to
                // mean no satellite.
                m_VisibleSatellites.Add(new SatelliteInfo(((ITranslate)Translator.Global).Localize("Settings.Hardware.NoSatellite")));

                foreach (var satInfo in list)
                {
                    m_VisibleSatellites.Add(satInfo);
                }
            }
        }

        private bool IsSatelliteVisible(int satId)
        {
            // Linear search by Id; reading VisibleSatellites fills the list on first use.
            foreach (var satInfo in VisibleSatellites)
            {
                if (satInfo.Id == satId)
                {
                    return true;
                }
            }
            return false;
        }

        private ILnb FindLnb(IAntenna antenna, int diseqcId)
        {
            // An antenna without an LNB list has no match; otherwise the first LNB with the DiSEqC
            // id is returned.
            if (antenna.Lnbs == null)
                return null;

            foreach (var lnb in antenna.Lnbs)
            {
                if (lnb.DiseqcId == diseqcId)
                    return lnb;
            }
            return null;
        }
    }
}
