/*
 * Drives the tray icon: it becomes the icon resource's data context and exposes the icon image,
 * tooltip text and the recording and remote-TV flags for binding. Initialize hooks the remote-TV
 * server and the global task manager and reads their current state, then builds icon and tooltip
 * once; Terminate unhooks both. Events raised off the UI thread are posted to the dispatcher
 * before any state changes. Every change of a state flag rebuilds icon and tooltip through
 * OnPropertyChanged.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Controls;
using System.Windows.Threading;
using WELTETIX.TV;
using WELTETIX.TV.Events;
using WELTETIX.TV.RemoteTv;
using WELTETIX.Misc.Util;
using WELTETIX.TV.Tasks;
using WELTETIX.TV.Record;
using WELTETIX.Translation;
using WELTETIX.WPFCore;
using Application = System.Windows.Application;

namespace TvApp
{
    public class TaskbarManager : DispatcherObject, IInitializable, INotifyPropertyChanged
    {
        #region Private Fields
        private WELTETIX.WPFCore.TaskbarNotification.TaskbarIcon m_TaskbarIcon;
        private bool m_IsInit;
        private string m_ToolTipText;
        private ImageSource m_IconSource;
        private bool m_IsRemoteTvEnabled;
        private bool m_IsWaitForRecording;
        private bool m_IsRecording;
        #endregion

        #region IInitializable Members

        public void Initialize(IInitializationData config)
        {
            // Set while attaching so the flag setters reached from RemoteTvAttach and
            // TaskManagerAttach skip the rebuild in OnPropertyChanged; the two explicit updates
            // below build once before it is cleared.
            m_IsInit = true;
            //get taskbar icon and set data context
            m_TaskbarIcon = (App.Current as Application).FindResource("TaskbarIcon") as WELTETIX.WPFCore.TaskbarNotification.TaskbarIcon;
            if(m_TaskbarIcon != null)
				m_TaskbarIcon.DataContext = this;

			//attach to Remote-TV events and surrogate current value
			RemoteTvAttach();

			//attach to Task-Manager events and surrogate current value
			TaskManagerAttach();

            //update 
            UpdateIconSource();
            UpdateToolTipText();
            m_IsInit = false;
        }

        public void Terminate(IInitializationData config)
        {
        	//detach from Task-Manager
        	TaskManagerDetach();
        	
			//detach from Remote-TV
			RemoteTvDetach();

            if (m_TaskbarIcon != null)
                m_TaskbarIcon = null;
        }
        #endregion
        #region Public Properties
        /// <summary>
        /// The text displayed within the taskbar tooltip
        /// </summary>
        public string ToolTipText
        {
            get { return m_ToolTipText; }
            private set
            {
                // Strings compare by value, so only a different text raises the event.
                if (m_ToolTipText != value)
                {
                    m_ToolTipText = value;
                    OnPropertyChanged("ToolTipText");
                }
            }
        }

        public ImageSource IconSource
        {
            get { return m_IconSource; }
            private set
            {
                // Compared by reference, so each newly created frame raises a notification.
                if (m_IconSource != value)
                {
                    m_IconSource = value;
                    OnPropertyChanged("IconSource");
                }
            }
        }
        #endregion
        #region Remote-TV
		private void RemoteTvAttach()
		{
			// The server comes from PublicInterface and may be absent; the flag then stays at its
			// default false.
			IRemoteTvServerHttp remoteTv = PublicInterface.Get<IRemoteTvServerHttp>();
			if (remoteTv != null)
			{
				remoteTv.PropertyChanged += OnRemoteTvPropertyChanged;
				IsRemoteTvEnabled = remoteTv.IsRunning;
			}
		}

		private void RemoteTvDetach()
		{
			IRemoteTvServerHttp remoteTv = PublicInterface.Get<IRemoteTvServerHttp>();
			if (remoteTv != null)
			{
				remoteTv.PropertyChanged -= OnRemoteTvPropertyChanged;
			}
		}

		private void OnRemoteTvPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
            // Off-thread events are re-posted to this object's dispatcher with the same arguments
            // and handled there, since a flag change ends in UI updates.
            if (!CheckAccess())
            {
                Dispatcher.BeginInvoke(DispatcherPriority.Background,
                    new PropertyChangedEventHandler(OnRemoteTvPropertyChanged), sender, e);
                return;
            }
			IRemoteTvServerHttp remoteTv = (IRemoteTvServerHttp)sender;			
			IsRemoteTvEnabled = remoteTv.IsRunning;
		}

		private bool IsRemoteTvEnabled
		{
			get { return m_IsRemoteTvEnabled; }
			set
			{
				if (m_IsRemoteTvEnabled != value)
				{
					m_IsRemoteTvEnabled = value;
					OnPropertyChanged("IsRemoteTvEnabled");
				}
			}
		}
		#endregion

        #region TaskManager
        private void TaskManagerAttach()
        {
            ITaskManager taskManager = TaskManager.Global;
            taskManager.TaskStateChanged += OnTaskManagerTaskStateChanged;
            taskManager.TaskListChanged += OnTaskManagerTaskListChanged;

            //surrogate initial values...
            UpdateIsRecording(taskManager);
        }

        private void TaskManagerDetach()
        {
            ITaskManager taskManager = TaskManager.Global;
			taskManager.TaskStateChanged -= OnTaskManagerTaskStateChanged;
			taskManager.TaskListChanged -= OnTaskManagerTaskListChanged;
        }

        private void OnTaskManagerTaskStateChanged(ITask t)
        {
			// Always posted, even from the UI thread; the task argument is not used, and the
			// running count is re-read from the global task manager.
			Dispatcher.BeginInvoke(DispatcherPriority.Normal,
                new EventHandlerT(() => UpdateIsRecording(TaskManager.Global))
            );
        }

        private void OnTaskManagerTaskListChanged(object sender, DataChangedEventArgs e)
        {
            if (!CheckAccess())
            {
                Dispatcher.BeginInvoke(DispatcherPriority.Background,
                    new DataChangedEventHandler(OnTaskManagerTaskListChanged), sender, e);
                return;
            }
            // sender is cast to ITaskManager, so the event is expected to come from the task
            // manager itself.
            UpdateIsRecording((ITaskManager)sender);
        }

        private void UpdateIsRecording(ITaskManager taskManager)
        {
            //check if something is recording
            IList<ITask> recordingTasks = taskManager.GetTasks(typeof(IRecordingTask), TaskState.Running, DateTime.MinValue, DateTime.MaxValue);
            IsRecording = (recordingTasks.Count > 0);
        }

		public bool IsRecording
        {
            get { return m_IsRecording; }
            set
            {
                if (value != m_IsRecording)
                {
                    m_IsRecording = value;
                    OnPropertyChanged("IsRecording");
                }
            }
        }

        public bool IsWaitForRecording
        {
            get { return m_IsWaitForRecording; }
            set
            {
                if (value != m_IsWaitForRecording)
                {
                    m_IsWaitForRecording = value;
                    OnPropertyChanged("IsWaitForRecording");
                }
            }
        }
		#endregion
        #region Update Taskbar Icon
        private void UpdateToolTipText()
        {
            ITranslator translator = Translator.Global;
            StringBuilder sb = new StringBuilder();
            // Tooltip is the application caption plus one bullet line per active state, recording
            // before remote TV.
            sb.Append(translator.Localize("App.Caption"));

            if (IsRecording)
                sb.Append("\n • " + translator.Localize("Taskbar.StateRecordingRunning"));

            if (IsRemoteTvEnabled)
                sb.Append("\n • " + translator.Localize("Taskbar.StateRemoteTvEnabled"));

            ToolTipText = sb.ToString();
        }

        /// <summary>
        /// set the TaskbarIcon icon based on whether it is recording or not
        /// </summary>
        private void UpdateIconSource()
        {
            // Recording wins over remote TV; with neither, the plain icon is used.
            if (IsRecording)
            {
				//Display red dot if recording is running
                IconSource = BitmapFrame.Create(new Uri("pack://application:,,,/TVCenter;component/Images/TaskBarIconRecord.ico"));
            }
            else if (IsRemoteTvEnabled)
            {
            	//Display different icon if remote is enabled
                IconSource = BitmapFrame.Create(new Uri("pack://application:,,,/TVCenter;component/Images/TaskBarIconRemoteTV.ico"));
            }
            else
            {
                IconSource = BitmapFrame.Create(new Uri("pack://application:,,,/TVCenter;component/Images/TaskBarIcon.ico"));
            }          
        }
        #endregion

        #region INotifyPropertiesChanged Members and Events
        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string propertyName)
        {
            // Only the three flags trigger a rebuild, and not during Initialize. ToolTipText and
            // IconSource pass straight to the event, so the rebuild that sets them does not
            // recurse. IsWaitForRecording triggers a rebuild though neither builder reads it.
            if (!m_IsInit)
                switch (propertyName)
                {
					case "IsRemoteTvEnabled":
					case "IsWaitForRecording":
                    case "IsRecording":
                        UpdateIconSource();
                        UpdateToolTipText();
                        break;
                }

            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));

        }
        #endregion
    }
}
