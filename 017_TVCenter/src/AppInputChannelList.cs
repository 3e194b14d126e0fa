/*
 * Keeps a channel list of analog AV inputs taken from the input configuration, and rebuilds it
 * whenever the global device set changes. CreateChannelList records the dispatcher of the thread
 * it runs on and fills a new collection. OnDevicesChanged later moves to that dispatcher and
 * refills the same collection in place. Id, Type and DisplayName return fixed values and throw
 * NotSupportedException on assignment.
 */
using System;
using System.Collections.Generic;
using System.Windows.Threading;
using WELTETIX.TV;
using WELTETIX.TV.Channels;
using WELTETIX.TV.Configuration;
using WELTETIX.TV.Events;
using WELTETIX.TV.Helper;
using WELTETIX.Translation;
using WELTETIX.WPFCore;

namespace TvApp
{
  public class AppInputChannelList : ChannelList, System.ComponentModel.INotifyPropertyChanged
  {
    private IInputConfigManager m_InputConfigManager;
    private Dispatcher m_OnCreationDispatcher;

    public AppInputChannelList(IInputConfigManager inputConfigManager)
      : base()
    {
      m_InputConfigManager = inputConfigManager;
      // The subscription starts here, but events that arrive before CreateChannelList has run are
      // ignored, because no dispatcher has been recorded yet.
      ConfigurationManager.Global.DevicesChanged += OnDevicesChanged;
    }

    public override int Id
    {
      get { return -3; }
      set { throw new NotSupportedException(); }
    }

    public override ChannelType Type
    {
      get { return WELTETIX.TV.Channels.ChannelType.AvInput; }
      set { throw new NotSupportedException(); }
    }

    public override string DisplayName
    {
      get { return Translator.Global.Localize("TV.AvInputs"); }
      set { throw new NotSupportedException(); }
    }

    protected override IList<IChannelBase> CreateChannelList()
    {
      ExtendedObservableCollection<IChannelBase> result = new ExtendedObservableCollection<IChannelBase>();
      // Records the creating thread's dispatcher, so that later device-change events raised on
      // other threads can be marshaled back to it.
      m_OnCreationDispatcher = Dispatcher.CurrentDispatcher;
      SetupInputList(result);
      return result;
    }

    void OnDevicesChanged(object sender, DataChangedEventArgs e)
    {
      if (m_OnCreationDispatcher == null)
      {
        return;
      }
      if (!m_OnCreationDispatcher.CheckAccess())
      {
        // Re-posts this same handler with the same arguments at Background priority; on the
        // dispatcher thread CheckAccess succeeds and the refill runs.
        m_OnCreationDispatcher.BeginInvoke(DispatcherPriority.Background, new DataChangedEventHandler(OnDevicesChanged), sender, e);
        return;
      }
      // Channels is expected to be the collection built in CreateChannelList, so the list is
      // refilled in place rather than replaced.
      ExtendedObservableCollection<IChannelBase> channels = Channels as ExtendedObservableCollection<IChannelBase>;
      SetupInputList(channels);
    }

    private void SetupInputList(ExtendedObservableCollection<IChannelBase> list)
    {
      IList<IInputConfig> inputs = new List<IInputConfig>();
      // With no input manager, inputs stays empty and the list is simply cleared.
      if (m_InputConfigManager != null)
      {
        m_InputConfigManager.Get(inputs, typeof(InputConfig), null);
      }
      // Clear and all adds sit between BeginUpdate and EndUpdate; keep any new changes to the list
      // inside this pair.
      list.BeginUpdate();
      list.Clear();
      foreach (IInputConfig input in inputs)
      {
        // Only inputs whose PvrInputName TunerHelper reports as analog become channels; every
        // other input is skipped.
        if (TunerHelper.IsAnalogInput(input.PvrInputName))
        {
          list.Add(new AppInputChannel(input));
        }
      }
      list.EndUpdate();
    }
  }
}
