/*
 * The channel-bound part that players and recorders share. It tunes to an IDeviceChannel and
 * signals completion through an IAsyncResult and a finished callback. It also covers stream
 * selection, analog input, audio output and timeshift settings, with events around channel changes
 * and tuning.
 */
using System;
using WELTETIX.Misc.Util;
using WELTETIX.TV.Channels;

namespace WELTETIX.TV.PvrManager
{
  public interface IPvrChannelObj : IPvrMgrObj, IDisposable
  {
    IChannelBase        CurrentChannel { get;  }
    /// <summary>
    /// CanSetChannel lets a caller test a channel before calling SetChannel, which is asynchronous.
    /// </summary>
    Boolean             CanSetChannel(IDeviceChannel channel);
    IAsyncResult        SetChannel(IDeviceChannel channel, EventHandlerT<Object, Object> finished);
    IChannelBase        CurrentChannelOfRunningDevice { get; }

    // stream selection
    IStreams<IAudioStream>     AudioStreams { get; }
    IStreams<ISubtitleStream>  SubtitleStreams { get;  }
    // analog input
    IAnalogInput        AnalogInput { get;  }
    // audio renderer
    String[]            AudioOutputs { get; }
    String              AudioOutput { get; set; }
    String              TimeshiftDirectory { get; set; }
    Int32               TimeshiftBufferSize { get; set; }
    Int32               TimeshiftDuration { get; set; }

    event EventHandlerT<IPvrChannelObj, IChannelBase> ChannelChangeBegin;
    event EventHandlerT<IPvrChannelObj, IChannelBase> ChannelChangeEnd;
    event EventHandlerT<IPvrChannelObj, IChannelBase> ChannelChangeFailed;
    event EventHandlerT<IPvrChannelObj, IDeviceChannel> Tuned;
    event EventHandlerT<IPvrChannelObj, IDeviceChannel> TuneFailed;
  }
}
