/*
 * Holds the tuning and stream parameters of a channel as found on one device, on top of the name
 * and numbering kept by ChannelBase. Most properties are plain field wrappers. Frequency and
 * VideoStandard also raise a property-changed notification, ChannelType derives itself from
 * ServiceType until set, and IsScrambled is derived from Scrambled. OnCopyFrom copies the device
 * values from another IDeviceChannel after the base class copies its own. ChannelHelper creates
 * instances when reading DeviceChannel XML, setting properties by name through their type
 * converters.
 */
using System.Text;

using WELTETIX.Misc.Media;
using WELTETIX.TV.Channels;
using WELTETIX.TV.Configuration;

namespace WELTETIX.TV.Helper
{
    public class DeviceChannel : ChannelBase, IDeviceChannel
    {
        #region IChannelBase
        public override ChannelType ChannelType
        {
            get
            {
                // On the first read with no type set, one is derived from ServiceType and stored.
                // A later ServiceType change then no longer affects the result unless ChannelType
                // is reset to NotSet.
                if (base.ChannelType == ChannelType.NotSet)
                {
                    base.ChannelType = ChannelBase.Service2ChannelType(this.ServiceType);
                }

                return base.ChannelType;
            }
            set
            {
                base.ChannelType = value;
            }
        }
        #endregion IChannelBase

        #region IDeviceChannel

        public Interop.TaldeVel._TunerType TunerType
        {
            get { return m_TunerType; }
            set { m_TunerType = value; }
        }

        public DeviceChannelState State
        {
            get { return m_State; }
            set { m_State = value; }
        }

        /// <summary>
        /// The frequency (in kHz)
        /// </summary>
        public int Frequency
        {
            get { return m_Frequency; }
            // Only this setter and VideoStandard's raise OnPropertyChanged; the other setters
            // change their fields silently.
            set { m_Frequency = value; OnPropertyChanged("Frequency"); }
        }
        public Polarisation Polarisation
        {
            get { return m_Polarisation; }
            set { m_Polarisation = value; }
        }

        public int SymbolRate
        {
            get { return m_SymbolRate; }
            set { m_SymbolRate = value; }
        }

        public BinaryConvolutionCodeRate OuterFecRate
        {
            get { return m_OuterFecRate; }
            set { m_OuterFecRate = value; }
        }

        public Modulation Modulation
        {
            get { return m_Modulation; }
            set { m_Modulation = value; }
        }

        public FecMethod OuterFecMethod
        {
            get { return m_OuterFecMethod; }
            set { m_OuterFecMethod = value; }
        }

        public int Bandwidth
        {
            get { return m_Bandwidth; }
            set { m_Bandwidth = value; }
        }

        /// <summary>
        /// The signal strength
        /// </summary>
        public int SignalStrength
        {
            get { return m_SignalStrength; }
            set { m_SignalStrength = value; }
        }

        /// <summary>
        /// The signal quality
        /// </summary>
        public int SignalQuality
        {
            get { return m_SignalQuality; }
            set { m_SignalQuality = value; }
        }

        public string Antenna
        {
            get { return m_Antenna; }
            set { m_Antenna = value; }
        }

        public string Device
        {
            get { return m_Device; }
            set { m_Device = value; }
        }

        public int ServiceId
        {
            get { return m_ServiceId; }
            set { m_ServiceId = value; }
        }

        public int OriginalNetworkId
        {
            get { return m_OriginalNetworkId; }
            set { m_OriginalNetworkId = value; }
        }

        public int TransportStreamId
        {
            get { return m_TransportStreamId; }
            set { m_TransportStreamId = value; }
        }

        public int SourceId
        {
            get { return m_SourceId; }
            set { m_SourceId = value; }
        }

        public int PmtPid
        {
            get { return m_PmtPid; }
            set { m_PmtPid = value; }
        }

        public int PcrPid
        {
            get { return m_PcrPid; }
            set { m_PcrPid = value; }
        }

        public ServiceType ServiceType
        {
            get { return m_ServiceType; }
            set { m_ServiceType = value; }
        }

        public string TeletextCache
        {
            get { return m_TeletextCache; }
            set { m_TeletextCache = value; }
        }

        public int StreamCount
        {
            get { return m_StreamCount; }
            set { m_StreamCount = value; }
        }

        public string StreamInfo
        {
            get { return m_StreamInfo; }
            set { m_StreamInfo = value; }
        }

        public int CountryCode
        {
            get { return m_CountryCode; }
            set { m_CountryCode = value; }
        }

        public ScrambleMode Scrambled
        {
            get { return m_Scrambled; }
            set { m_Scrambled = value; }
        }

        public bool IsScrambled
        {
            // True for any scramble mode other than None; it has no field of its own and is
            // computed on each read.
            get { return m_Scrambled != ScrambleMode.None; }
        }

        public Interop.TaldeVel.tagAnalogVideoStandard VideoStandard
        {
            get { return m_VideoStandard; }
            set { m_VideoStandard = value; OnPropertyChanged("VideoStandard"); }
        }

        /// <summary>
        /// Id of the linked virtual channel, 0 when unlinked. ChannelHelper.GetVirtualChannelId
        /// reads it to compare device channels.
        /// </summary>
        public int VirtualChannelId
        {
            get { return m_VirtualChannelId; }
            set { m_VirtualChannelId = value; }
        }

        /// <summary>
        /// ChannelHelper.SerializeDeviceChannel skips this property because it has no string form,
        /// so it is not restored from XML.
        /// </summary>
        public IAntennaConfig AntennaConfig
        {
            get { return m_AntennaConfig; }
            set { m_AntennaConfig = value; }
        }
        #endregion IDeviceChannel

        #region Interface methods

        /// <summary>
        /// Three parts on separate lines: the display name, then device and tuner type, then the
        /// antenna configuration if one is set.
        /// </summary>
        public override string ToString()
        {
            StringBuilder builder = new StringBuilder();
            builder.AppendFormat("{0} \n", DisplayName);
            builder.AppendFormat("{0} - {1} \n", Device, TunerType.ToString());
            if(m_AntennaConfig != null)
            {
                builder.AppendFormat("{0}", m_AntennaConfig.ToString());
            }
        
            return builder.ToString();
        }
        #endregion Interface methods

        #region private methods

        /// <summary>
        /// Runs the base copy first, then copies each device value only if the source is an
        /// IDeviceChannel.
        /// </summary>
        protected override void OnCopyFrom(IChannelBase channelBase)
        {
            base.OnCopyFrom(channelBase);

            IDeviceChannel deviceChannel = channelBase as IDeviceChannel;
            if (deviceChannel == null)
            {
                return;
            }

            this.TunerType = deviceChannel.TunerType;
            this.State = deviceChannel.State;
            // Frequency and, below, VideoStandard are assigned to their fields directly, so
            // copying raises no change notification.
            this.m_Frequency = deviceChannel.Frequency;
            this.Polarisation = deviceChannel.Polarisation;
            this.SymbolRate = deviceChannel.SymbolRate;
            this.OuterFecRate = deviceChannel.OuterFecRate;
            this.Modulation = deviceChannel.Modulation;
            this.OuterFecMethod = deviceChannel.OuterFecMethod;
            this.Bandwidth = deviceChannel.Bandwidth;
            this.SignalStrength = deviceChannel.SignalStrength;
            this.SignalQuality = deviceChannel.SignalQuality;
            this.Antenna = deviceChannel.Antenna;
            this.Device = deviceChannel.Device;
            this.ServiceId = deviceChannel.ServiceId;
            this.OriginalNetworkId = deviceChannel.OriginalNetworkId;
            this.TransportStreamId = deviceChannel.TransportStreamId;
            this.SourceId = deviceChannel.SourceId;
            this.PmtPid = deviceChannel.PmtPid;
            this.PcrPid = deviceChannel.PcrPid;
            this.ServiceType = deviceChannel.ServiceType;
            this.TeletextCache = deviceChannel.TeletextCache;
            this.StreamCount = deviceChannel.StreamCount;
            this.StreamInfo = deviceChannel.StreamInfo;
            this.CountryCode = deviceChannel.CountryCode;
            this.Scrambled = deviceChannel.Scrambled;
            this.m_VideoStandard = deviceChannel.VideoStandard;
            // AntennaConfig is assigned, not cloned. VirtualChannelId is not copied at all, so
            // this object keeps its own link.
            this.AntennaConfig = deviceChannel.AntennaConfig;
        }
        #endregion private methods

        #region private members

        /// <summary>
        /// Backing fields; each holds its type's zero or null default until set or copied.
        /// </summary>
        private Interop.TaldeVel._TunerType m_TunerType;
        private DeviceChannelState m_State;
        private int m_Frequency;
        private Polarisation m_Polarisation;
        private int m_SymbolRate;
        private BinaryConvolutionCodeRate m_OuterFecRate;
        private Modulation m_Modulation;
        private FecMethod m_OuterFecMethod;
        private int m_Bandwidth;
        private int m_SignalStrength;
        private int m_SignalQuality;
        private string m_Antenna;
        private string m_Device;
        private int m_ServiceId;
        private int m_OriginalNetworkId;
        private int m_TransportStreamId;
        private int m_SourceId;
        private int m_PmtPid;
        private int m_PcrPid;
        private ServiceType m_ServiceType;
        private string m_TeletextCache;
        private int m_StreamCount;
        private string m_StreamInfo;
        private int m_CountryCode;
        private ScrambleMode m_Scrambled;
        private Interop.TaldeVel.tagAnalogVideoStandard m_VideoStandard;
        private int m_VirtualChannelId;
        private IAntennaConfig m_AntennaConfig;

        #endregion private members
    }
}
