namespace Interop.TaldeVel
{
    // Parameter ids of the TaldeVel decoder (IPvrMode.Codec) and of its channel objects, as 004's Player sets and reads them.
    public enum VideoParameter
    {
        Video_Standard = 0x5001, Video_Hardware_Accelerated = 0x5002, Video_Hardware_Memory_Limit_Enabled = 0x5003,
        Video_Hardware_Memory_Limit = 0x5004, Video_OSD_Background = 0x5010, Video_OSD_Red = 0x5011, Video_OSD_Green = 0x5012,
        Video_OSD_Blue = 0x5013,
    }

    public enum AudioParameter
    {
        Audio_SPDIF_Output = 0x5101,
    }

    public enum ChannelParam
    {
        ChannelPar_StreamType = _ChannelProperty.propChannelServiceType,
    }
}
