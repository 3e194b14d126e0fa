namespace WELTETIX.TBone
{
    using System.Runtime.InteropServices.ComTypes;
    using System.Security;
    
    
    ///tagAVParameters
    public enum tagAVParameters
    {
        
        ///Video_Min
        Video_Min = 0,
        
        ///Video_Title
        Video_Title = 0,
        
        ///Video_BottomUp
        Video_BottomUp = 1,
        
        ///Video_DeInterlace
        Video_DeInterlace = 2,
        
        ///Video_SrcInterlaceOverride
        Video_SrcInterlaceOverride = 3,
        
        ///Video_Rotation
        Video_Rotation = 4,
        
        ///Video_Crop
        Video_Crop = 5,
        
        ///Video_AutoColorCorrect
        Video_AutoColorCorrect = 6,
        
        ///Video_FFStrength
        Video_FFStrength = 7,
        
        ///Video_SrcPelRatio
        Video_SrcPelRatio = 8,
        
        ///Video_BitRate
        Video_BitRate = 9,
        
        ///Video_AvgBitRate
        Video_AvgBitRate = 10,
        
        ///Video_FrameRate
        Video_FrameRate = 11,
        
        ///Video_Width
        Video_Width = 12,
        
        ///Video_Height
        Video_Height = 13,
        
        ///Video_XPel
        Video_XPel = 14,
        
        ///Video_YPel
        Video_YPel = 15,
        
        ///Video_AspectRatio
        Video_AspectRatio = 16,
        
        ///Video_Quality
        Video_Quality = 17,
        
        ///Video_Profile
        Video_Profile = 18,
        
        ///Video_RendererVersion
        Video_RendererVersion = 19,
        
        /// Video_AutoDar
        Video_AutoDar = 20,
        
        ///Video_Max
        Video_Max = 4095,
        
        ///Audio_Min
        Audio_Min = 4096,
        
        ///Audio_SampleFrequency
        Audio_SampleFrequency = 4096,
        
        ///Audio_Channels
        Audio_Channels = 4097,
        
        ///Audio_Resolution
        Audio_Resolution = 4098,
        
        ///Audio_Layer
        Audio_Layer = 4099,
        
        ///Audio_Mode
        Audio_Mode = 4100,
        
        ///Audio_BitRate
        Audio_BitRate = 4101,
        
        ///Audio_Streams
        Audio_Streams = 4102,
        
        ///Audio_Max
        Audio_Max = 8191,
        
        ///Graph_Grabber
        Graph_Grabber = 8192,
        
        ///Graph_GraphBuilder
        Graph_GraphBuilder = 8193,
    }
}
