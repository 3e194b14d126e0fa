/*
 * Wraps a Recorder as a schedulable TV task whose settings are the recorder's own. Prepare and Run
 * advance the base task only when the recorder actually reached Pause or Running. Completion comes
 * from the recorder's WorkState notifications, which set the task Result and stop the base task.
 * Serialization stores the source channel by id and restores it through the channel manager, and
 * InstantRecordingTask treats an early stop as success.
 */
using WELTETIX.TV.Channels;
using WELTETIX.TV.Configuration;
using WELTETIX.TV.Helper;
using WELTETIX.TV.Tasks;
using System;
using System.ComponentModel;
using System.Xml;
using WELTETIX.Misc.Util;

namespace WELTETIX.TV.Record
{
  #region RecordingTask

  public class RecordingTask : BaseTvTask, IRecordingTask
  {
    #region fields

    private IConfiguration m_Configuration;
    private IRecorder m_Recorder;

    #endregion

    #region ctors

    public RecordingTask(IConfiguration configuration)
    {
      m_Configuration = configuration;
      m_Recorder = new Recorder(configuration);
      // Subscribed once for the task's lifetime, so every recorder WorkState change reaches
      // OnRecorderPropertyChanged.
      m_Recorder.PropertyChanged += OnRecorderPropertyChanged;
    }

    #endregion

    #region IRecordingTask members

    public IRecordingSettings Settings
    {
      get { return m_Recorder.Settings; }
      set { m_Recorder.Settings = value; }
    }

    public override string DisplayName
    {
      get
      {
        // Without an explicit name, the source channel's name is shown; a source that is not a
        // channel falls back to the base value.
        if (base.DisplayName == null)
        {
          IChannelBase channelBase = Settings.Source as IChannelBase;
          if (channelBase != null)
          {
            return channelBase.DisplayName;
          }
        }

        return base.DisplayName;
      }
      set
      {
        base.DisplayName = value;
      }
    }

    public override void Prepare()
    {
      m_Recorder.Prepare();

      // The base task is prepared only when the recorder reached Pause, i.e. Prepare succeeded.
      if (m_Recorder.WorkState == WELTETIX.Misc.Media.WorkState.Pause)
      {
        base.Prepare();
      }
    }

    public override void Run()
    {
      m_Recorder.Run();

      if (m_Recorder.WorkState == WELTETIX.Misc.Media.WorkState.Running)
      {
        base.Run();
      }
    }

    public override void Stop()
    {
      m_Recorder.Stop();
    }

    #endregion

    #region BaseTvTasks members

    public override bool IsValid
    {
      get
      {
        return base.IsValid && Settings.Source != null;
      }
    }

    #endregion

    #region ITask members

    public override void Serialize(XmlWriter writer)
    {
      base.Serialize(writer);

      IChannelBase channelBase = Settings.Source as IChannelBase;
      if (channelBase != null)
      {
        IDeviceChannel deviceChannel = channelBase as IDeviceChannel;
        // A plain channel is written as its Id, e.g. "5", and a device channel as
        // VirtualChannelId.Id, e.g. "3.7"; Destination and EpgData are written only when there is
        // a channel source.
        string idString = 
          deviceChannel == null ? 
            string.Format("{0}", channelBase.Id) : 
            string.Format("{0}.{1}", deviceChannel.VirtualChannelId, deviceChannel.Id);

        writer.WriteAttributeString("ChannelId", idString);
        if( Settings.Destination != null )
        {
          writer.WriteAttributeString("Destination", Settings.Destination.ToString());
        }
        writer.WriteAttributeString("EpgData", Settings.EpgData);
      }
    }

    public override void Deserialize(XmlReader reader)
    {
      base.Deserialize(reader);

      string sChannelId = reader.GetAttribute("ChannelId");
      if (sChannelId != null)
      {
        string[] fields = sChannelId.Split('.');
        // With a dot, only the second field, the device channel id, is used for the lookup;
        // int.Parse throws on a non-numeric field.
        if (fields.Length > 1)
        {
          Settings.Source = m_Configuration.ChannelManager.DeviceChannelGet(int.Parse(fields[1]), typeof(DeviceChannel));
        }
        else
        {
          Settings.Source = m_Configuration.ChannelManager.ChannelGet(int.Parse(fields[0]), typeof(Channel));
        }
      }
      // Destination is read back as a string, matching the string cast in Recorder.Prepare; a
      // missing attribute gives null.
      Settings.Destination = reader.GetAttribute("Destination");
      Settings.EpgData = reader.GetAttribute("EpgData");
    }

    public override void CopyFrom(ITask other, bool bStayInSync)
    {
      base.CopyFrom(other, bStayInSync);
      // other must be an IRecordingTask, because its Settings are read without a null check;
      // Profile is not copied.
      IRecordingTask otherRecordingTask = other as IRecordingTask;

      Settings.Source = otherRecordingTask.Settings.Source;
      Settings.Destination = otherRecordingTask.Settings.Destination;
      Settings.EpgData = otherRecordingTask.Settings.EpgData;
    }

    public override string ToString()
    {
      // RealStartTime uses the "g" short date and time pattern, RealEndTime only the "t" short
      // time.
      return string.Format(
        "{0} - {1} : {2}",
        RealStartTime.ToString("g"),
        RealEndTime.ToString("t"),
        DisplayName);
    }

    #endregion

    #region event handling (IRecorder)

    private void OnRecorderPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      if (e.PropertyName == "WorkState")
      {
        // A recorder Result of 0 gives Ok and anything else gives Error; if EndTime is still more
        // than 5 seconds away, the recording ended early and is marked Aborted instead.
        if (m_Recorder.WorkState == WELTETIX.Misc.Media.WorkState.Stop)
        {
          base.Stop();

          Result = m_Recorder.Result == 0 ? TaskResult.Ok : TaskResult.Error;
          if (EndTime > DateTime.Now.AddSeconds(5))
          {
            Result = TaskResult.Aborted;
          }

          // Unprepare is started asynchronously rather than called inside this handler, which
          // itself runs from the recorder's state change.
          new EventHandlerT(m_Recorder.Unprepare).BeginInvoke(null, null);
        }
        else if (m_Recorder.WorkState == WELTETIX.Misc.Media.WorkState.Halted)
        {
          base.Stop();
          Result = TaskResult.Error;
        }
      }
    }

    #endregion
  }
  #endregion

  #region InstantRecordingTask

  public class InstantRecordingTask : RecordingTask
  {
    #region ctors

    public InstantRecordingTask(IConfiguration configuration) : base(configuration)
    {
      StartOffset = TimeSpan.Zero;
      EndOffset = TimeSpan.Zero;
      Flags = TaskFlags.Protected;
    }

	#endregion

    /// <summary>
    /// A stop before EndTime would otherwise leave Result as Aborted; here it counts as Ok, and the
    /// actual end time is stamped.
    /// </summary>
    public override void Stop()
    {
      base.Stop();
      if( Result == TaskResult.Aborted )
      {
        Result = TaskResult.Ok;
      }
      RealEndTime = DateTime.Now;
    }
  }

	#endregion
}
