/*
 * Holds the settings of one capture input: its identity, the device it belongs to, and its analog
 * video and audio settings. DisplayName, VideoStandard, Brightness, Contrast, Saturation, Hue,
 * AudioInput and AudioLevel raise PropertyChanged, and only when the new value differs from the
 * stored one. Id, the source and input names, and the device fields are plain storage with no
 * notification, so binding to them will not see later changes. The setters apply no range checks,
 * and the picture and audio levels start at 50.
 */
using System.ComponentModel;
using Interop.TaldeVel;

namespace WELTETIX.TV.Configuration
{
  //
  // InputConfig
  //

  public class InputConfig : IInputConfig, INotifyPropertyChanged
  {
    public int Id
    {
      get { return m_Id; }
      set { m_Id = value; }
    }

    public virtual string DisplayName
    {
      get { return m_DisplayName; }
      set 
      {
        // Comparing first means that assigning the current value raises no event; strings are
        // compared by value.
        if (m_DisplayName != value)
        {
          m_DisplayName = value;
          // The name passed to the event must match the property name, or bound listeners will
          // ignore it.
          OnPropertyChanged("DisplayName");
        };
      }
    }

    public string PvrSourceName
    {
      get { return m_PvrSourceName; }
      set { m_PvrSourceName = value; }
    }

    public string PvrInputName
    {
      get { return m_PvrInputName; }
      set { m_PvrInputName = value; }
    }

    public int DeviceConfigId
    {
      get { return m_DeviceConfigId; }
      set { m_DeviceConfigId = value; }
    }

    public string DeviceName
    {
      get { return m_DeviceName; }
      set { m_DeviceName = value; }
    }

    public string DevicePvrId
    {
      get { return m_DevicePvrId; }
      set { m_DevicePvrId = value; }
    }

    public DeviceState DeviceState
    {
      get { return m_DeviceState; }
      set { m_DeviceState = value; }
    }

    public tagAnalogVideoStandard VideoStandard
    {
      get { return m_VideoStandard; }
      set 
      {
        if (m_VideoStandard != value)
        {
          m_VideoStandard = value;
          OnPropertyChanged("VideoStandard");
        }
      }
    }

    public int Brightness
    {
      get { return m_Brightness; }
      set 
      {
        if (m_Brightness != value)
        {
          m_Brightness = value;
          OnPropertyChanged("Brightness");
        }
      }
    }

    public int Contrast
    {
      get { return m_Contrast; }
      set 
      {
        if (m_Contrast != value)
        {
          m_Contrast = value;
          OnPropertyChanged("Contrast");
        }
      }
    }

    public int Saturation
    {
      get { return m_Saturation; }
      set 
      {
        if (m_Saturation != value)
        {
          m_Saturation = value;
          OnPropertyChanged("Saturation");
        }
      }
    }

    public int Hue
    {
      get { return m_Hue; }
      set 
      {
        if (m_Hue != value)
        {
          m_Hue = value;
          OnPropertyChanged("Hue");
        }
      }
    }

    public string AudioInput
    {
      get { return m_AudioInput; }
      set 
      {
        if (m_AudioInput != value)
        {
          m_AudioInput = value;
          OnPropertyChanged("AudioInput");
        }
      }
    }

    public int AudioLevel
    {
      get { return m_AudioLevel; }
      set 
      {
        if (m_AudioLevel != value)
        {
          m_AudioLevel = value;
          OnPropertyChanged("AudioLevel");
        }
      }
    }

    #region INotifyPropertyChanged Members

    public event PropertyChangedEventHandler PropertyChanged;

    /// <summary>
    /// With no subscribers this does nothing.
    /// </summary>
    protected void OnPropertyChanged(string propertyName)
    {
      if (PropertyChanged != null)
        PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
    }

    #endregion

    /// <summary>
    /// String fields start empty rather than null.
    /// </summary>
    private string m_DisplayName = string.Empty;
    private string m_PvrSourceName = string.Empty;
    private string m_PvrInputName = string.Empty;
    private string m_DeviceName = string.Empty;
    private string m_DevicePvrId = string.Empty;
    /// <summary>
    /// The picture levels and the audio level default to 50; whatever a setter receives is stored
    /// unchecked.
    /// </summary>
    private int m_Brightness = 50;
    private int m_Contrast = 50;
    private int m_Saturation = 50;
    private int m_Hue = 50;
    private string m_AudioInput = string.Empty;
    private int m_AudioLevel = 50;

    //
    // attributes
    //
    private int m_Id;
    private int m_DeviceConfigId;
    private DeviceState m_DeviceState;
    private tagAnalogVideoStandard   m_VideoStandard;
  }
}
