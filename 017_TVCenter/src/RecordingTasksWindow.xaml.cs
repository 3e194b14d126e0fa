/*
 * Lists scheduled recording tasks and lets the user create, edit and delete them, alongside a
 * localized panel linking to an external programme guide. The constructor subscribes to culture
 * changes and to the global task manager's list-changed event, and OnClosed removes both. Each
 * list change is posted to the dispatcher and rebuilds the list from the task manager while
 * keeping the selection. New and edited tasks open a modal RecordingTaskWindow; deletions go
 * straight to the task manager by id.
 */
using System;
using System.Diagnostics;
using System.Collections;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Windows.Input;
using System.Windows.Documents;
using System.Windows.Media.Imaging;
using System.ComponentModel;
using Interop.TaldeVel;
using WELTETIX.Misc.Util;
using WELTETIX.TV;
using WELTETIX.TV.Channels;
using WELTETIX.TV.Events;
using WELTETIX.TV.Tasks;
using WELTETIX.TV.Record;
using WELTETIX.TV.Helper;
using WELTETIX.Translation;
using WELTETIX.WPFCore;
using IChannelList = WELTETIX.TV.Channels.IChannelList;

namespace TvApp
{
	/// <summary>
	/// Interaction logic for RecordingTasksWindow.xaml
	/// </summary>
    public partial class RecordingTasksWindow : WELTETIX.WPFCore.Window
    {
        /// <summary>
        /// Optional; when set, a new task takes the source currently playing in it.
        /// </summary>
        private MediaPlayerContext m_MediaPlayerContext;

        public RecordingTasksWindow()
        {
            InitializeComponent();

            //localize
            Translator.Global.CultureChanged += OnLocalize;
            OnLocalize(Translator.Global.CurrentCulture);

            //hook to task list changed events
            TaskManager.Global.TaskListChanged += OnTaskListChanged;
            UpdateTaskList();

            //attach bindings and sorting once loaded
            Loaded += OnLoaded;
        }

        public MediaPlayerContext MediaPlayerContext
        {
            get { return m_MediaPlayerContext; }
            set
            {
                m_MediaPlayerContext = value;
            }
        }

        //attach command bindings and sort the task list
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            App app = App.Current;
            if (app == null)
                return;

            //attach key handler
            app.AttachCommandAndInputBindings(this);

            m_ListBoxTasks.Items.SortDescriptions.Clear();
            // Shows the newest start time first.
            m_ListBoxTasks.Items.SortDescriptions.Add(new SortDescription("StartTime", ListSortDirection.Descending));
        }

        //localize
        private void OnLocalize(System.Globalization.CultureInfo culture)
        {
            ITranslator translator = Translator.Global;
            // Inlines are cleared and both click handlers removed before rebuilding, so repeated
            // culture changes neither stack handlers nor repeat the link text.
            m_LinkEpgGuide.Inlines.Clear();
            m_LinkEpgGuide.Click -= OnLinkEpgGuide_Click;
            m_LinkEpgGuide.Click -= OnLinkOnGuide_Click;
            // Australian digital regions get the TitanTV web link. Elsewhere an OnGuide launch
            // link appears only when OnGuide.ExePath is found; otherwise install text and a blank
            // link with no click handler are shown.
            if (CountryHelper.Global.IsTunerTypeCountry(_TunerType.DigitalAustralia, App.Current.SettingsBag.RegionCode))
            {
                m_ImageEpgGuide.Source = new BitmapImage(new Uri("pack://application:,,,/Images/EpgTitanTV.png"));
                m_TextEpgGuide.Text = translator.Localize("RecordingTasks.DescTitanTV");
                m_LinkEpgGuide.ContentStart.InsertTextInRun(translator.Localize("RecordingTasks.LaunchTitanTV"));
                m_LinkEpgGuide.NavigateUri = new Uri(translator.Localize("RecordingTasks.LinkTitanTV"));
                m_LinkEpgGuide.Click += OnLinkEpgGuide_Click;
            }
            else
            {
                string path = OnGuide.ExePath;
                if (path != null)
                {
                    m_ImageEpgGuide.Source = new BitmapImage(new Uri("pack://application:,,,/Images/EpgOnGuide.png"));
                    m_TextEpgGuide.Text = translator.Localize("RecordingTasks.DescOnGuide");
                    m_LinkEpgGuide.ContentStart.InsertTextInRun(translator.Localize("RecordingTasks.LaunchOnGuide"));
                    m_LinkEpgGuide.Click += OnLinkOnGuide_Click;
                }
                else
                {
                    m_ImageEpgGuide.Source = new BitmapImage(new Uri("pack://application:,,,/Images/EpgOnGuide.png"));
                    m_TextEpgGuide.Text = translator.Localize("RecordingTasks.DescOnGuide") + '\n' + translator.Localize("RecordingTasks.DescOnGuideInstall");
                    m_LinkEpgGuide.ContentStart.InsertTextInRun(" ");
                }
            }
        }

        protected override void OnClosed(EventArgs e)
        {
            Translator.Global.CultureChanged -= OnLocalize;
            TaskManager.Global.TaskListChanged -= OnTaskListChanged;
            base.OnClosed(e);
        }

        //hyperlink events
        private void OnLinkEpgGuide_Click(object sender, RoutedEventArgs e)
        {
            var link = sender as Hyperlink;
            try
            {
                // Opens the localized address through the shell; any exception is caught and
                // dropped.
                Process.Start(link.NavigateUri.AbsoluteUri);
            }
            catch
            { }
        }

        private void OnLinkOnGuide_Click(object sender, RoutedEventArgs e)
        {
            OnGuide.Activate();
        }

        //toolbar events
        private void OnButtonNew_Click(object sender, RoutedEventArgs e)
        {
            IRecordingTask newTask = RecordHelper.CreateRecordingTask();

            // Set the task's source based on whatever is currently playing.
            if (this.MediaPlayerContext != null)
            {
                newTask.Settings.Source = MediaPlayerContext.CurrentSource;
            }

            // If nothing was playing, use the first channel in the first channel list
            if (newTask.Settings.Source == null)
            {
                IList<IChannelList> lists = App.Current.TvContext.ChannelLists;
                if (lists.Count > 0)
                {
                    IChannelList list = lists[0];
                    if (list.Count > 0)
                        newTask.Settings.Source = list[0];
                }
            }

            RecordingTaskWindow window = new RecordingTaskWindow(newTask);
            window.Owner = GetWindow(this);
            window.ShowDialog();
        }

        private void OnButtonEdit_Click(object sender, RoutedEventArgs e)
        {
            EditTask();
        }

        private void OnButtonDelete_Click(object sender, RoutedEventArgs e)
        {
            DeleteTasks();
        }

        //listbox events
        private void OnTasksMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            EditTask();
        }

        private void OnTasksKeyDown(object sender, KeyEventArgs e)
        {
            // Delete and Backspace both delete the selection; Return edits it.
            if (e.Key == Key.Delete || e.Key == Key.Back)
            {
                DeleteTasks();
            }
            else if (e.Key == Key.Return)
            {
                EditTask();
            }
        }

        //task list events
        private void OnTaskListChanged(object sender, DataChangedEventArgs e)
        {
            // Posted at Background priority to the window's dispatcher, whatever thread raised the
            // event, so UpdateTaskList touches the list box on its own thread. It also means the
            // list is not replaced while DeleteTasks is still iterating the selection.
            Dispatcher.BeginInvoke(DispatcherPriority.Background, new MethodNoParam(UpdateTaskList));
        }

        //support functions
        private void UpdateTaskList()
        {
            // Id and index are saved before ItemsSource is replaced so the selection can be
            // restored, first by matching task id, then by position.
            int currentIndex = m_ListBoxTasks.SelectedIndex;
            ITask selectedTask = m_ListBoxTasks.SelectedItem as ITask;
            long selectedTaskId = selectedTask != null ? selectedTask.Id : -1;
            IList<ITask> records = TaskManager.Global.GetTasks(typeof(IRecordingTask), TaskState.Scheduled, DateTime.MinValue, DateTime.MaxValue);
            m_ListBoxTasks.ItemsSource = records;

            foreach (ITask Task in records)
            {
                if (Task.Id == selectedTaskId)
                {
                    m_ListBoxTasks.SelectedItem = Task;
                    break;
                }
            }
            // Position fallback when the task is gone. Example: five tasks with index 4 selected;
            // deleting it leaves four, 4 is not below the count, so index 3 is chosen. With
            // nothing selected, currentIndex is -1, the first test passes and -1 is set again.
            if (m_ListBoxTasks.SelectedIndex == -1)
            {
                if (records.Count > currentIndex)
                {
                    m_ListBoxTasks.SelectedIndex = currentIndex;
                }
                else if (records.Count > 0)
                {
                    m_ListBoxTasks.SelectedIndex = Math.Max(0, currentIndex - 1);
                }
            }
        }

        private void EditTask()
        {
            IRecordingTask selectedTask = m_ListBoxTasks.SelectedItem as IRecordingTask;
            if (selectedTask == null)
                return;

            //create editable version of the task
            IRecordingTask editableTask = new RecordingTask(App.Current.TvContext.Configuration);
            ((ITaskInternal)editableTask).CopyFrom(selectedTask, false);

            //show editing window
            RecordingTaskWindow window = new RecordingTaskWindow(editableTask);
            window.Owner = GetWindow(this);
            window.ShowDialog();
        }

        private void DeleteTasks()
        {
            var selectedItems = m_ListBoxTasks.SelectedItems;
            foreach (ITask Task in selectedItems)
                TaskManager.Global.Remove(Task.Id);
        }
    }    
}
