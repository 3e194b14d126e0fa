/*
 * Code-behind for a settings page that edits TV channel lists of one channel type. The left list
 * box shows every channel of that type and can be searched. The tree shows the matching channel
 * lists, with their channels as children. Channels are dragged from the list box or within the
 * tree, and dropped channels are copied as new AppChannel objects. The page's drag, drop, key and
 * rename handlers change the lists in place and then renumber list positions with UpdateListIndex.
 * Channels and lists can also be saved to or loaded from an XML file on a thread-pool worker, and
 * Progress and IsWorking report that work to the UI.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Threading;

using Microsoft.Win32;

using WELTETIX.QUASL;
using WELTETIX.WPFCore;
using WELTETIX.Misc.Util;
using WELTETIX.Translation;
using WELTETIX.TV;
using WELTETIX.TV.Channels;
using WELTETIX.TV.Assistant;
using WELTETIX.TV.Configuration;
using WELTETIX.TV.MemoryStick;

namespace TvApp
{
    /// <summary>
    /// Interaction logic for SettingsPageChannels.xaml
    /// </summary>
    public partial class SettingsPageChannels : UserControl , INotifyPropertyChanged
    {
        /// <summary>
        /// Custom sort applied to the all-channels list box view in the constructor.
        /// </summary>
        private ChannelSorter m_Sorter = new ChannelSorter();

        /// <summary>
        /// Backing field for AllChannels, which is set once in the constructor and announced
        /// through PropertyChanged.
        /// </summary>
        private ChannelList m_AllChannels;
        /// <summary>
        /// Lower-cased search text that FilterChannel compares against; it is only updated while
        /// the search box is non-empty.
        /// </summary>
        private string m_FilterText;

        /// <summary>
        /// Wraps the context's ChannelLists so the tree gets its own view, with its own filter and
        /// sort.
        /// </summary>
        private CollectionViewSource m_CollectionViewSource;

        /// <summary>
        /// Static, so one advanced-edit window is shared by every instance of this page and reused
        /// while it is still visible.
        /// </summary>
        private static StandardDialog m_EditDialog;

        public SettingsPageChannels(ISettingsNavigation settingsNavigation)
        {
            // Derived classes must override ChannelType, because the constructor reads it below
            // and the base getter throws.
            TvContext tvContext = App.Current.TvContext;
            // DataContext is set to the page before InitializeComponent, so the XAML bindings
            // resolve against this object's properties.
            this.DataContext = this;

            InitializeComponent();

            var configManager = App.Current.SettingsBag;

            // initialize all channellists!
            this.AllChannels = new AllChannelsList(tvContext.ChannelManager, this.ChannelType);

            m_ListBoxAllChannels.DragDataFormat = "IChannel";
            // The cast needs the list box's ItemsSource to be set by this point and to produce a
            // ListCollectionView, or it throws.
            ListCollectionView view = (ListCollectionView) CollectionViewSource.GetDefaultView(m_ListBoxAllChannels.ItemsSource);
            view.CustomSort = m_Sorter;

            // A separate CollectionViewSource gives the tree a view whose filter and sort do not
            // affect other views of the same ChannelLists collection.
            m_CollectionViewSource = new CollectionViewSource();
            m_CollectionViewSource.Source = tvContext.ChannelLists;

            m_TreeViewChannelLists.ItemTemplateSelector = new ChannelListTreeViewTemplateSelector();
            m_TreeViewChannelLists.ItemsSource = m_CollectionViewSource.View;
            m_TreeViewChannelLists.DragDataFormat = "IChannel";
            // The tree only shows AppChannelList items whose Type equals this page's ChannelType.
            m_TreeViewChannelLists.Items.Filter = new Predicate<object>(FilterChannelList);
            // All of the tree's drag and drop steps go through the handlers below: CanDrag,
            // BeginDrag, EndDrag, CanDrop, CanDropInternal, Dropped and CloneTreeViewDataItem.
            m_TreeViewChannelLists.CanDrag += new CanDragEventHandler(OnTreeViewChannelListCanDrag);
            m_TreeViewChannelLists.BeginDrag += new DraggingEventHandler(OnTreeViewDraggingBegin);
            m_TreeViewChannelLists.EndDrag += new DraggingEventHandler(OnTreeViewDraggingEnd);
            m_TreeViewChannelLists.CanDrop += new CanDropEventHandler(OnTreeViewChannelListsCanDrop);
            m_TreeViewChannelLists.CanDropInternal += new CanDropEventHandler(OnTreeViewChannelListsCanDropInternal);
            m_TreeViewChannelLists.Dropped += new DroppedEventHandler(OnTreeViewChannelListsDropped);
            m_TreeViewChannelLists.CloneTreeViewDataItem += new WELTETIX.WPFCore.TreeView.CloneTreeViewDataItemEventHandler(OnTreeViewChannelListsCloneTreeViewDataItem);
            m_TreeViewChannelLists.KeyDown += new KeyEventHandler(OnTreeViewChannelListsKeyDown);

            // Top-level lists are sorted by name, A before Z. This sorting only applies to the
            // list nodes, not to channel order inside a list.
            m_TreeViewChannelLists.Items.SortDescriptions.Clear();
            m_TreeViewChannelLists.Items.SortDescriptions.Add(new System.ComponentModel.SortDescription("DisplayName", System.ComponentModel.ListSortDirection.Ascending));
        }

        #region properties

        public ChannelList AllChannels
        {
            get { return m_AllChannels; }
            // Protected, so only this page or a derived page can replace the list, and each
            // replacement raises PropertyChanged for "AllChannels".
            protected set
            {
                m_AllChannels = value;
                OnNotityPropertyChanged("AllChannels");
            }
        }

        public virtual string DisplayName
        {
            // The base getter throws, so every concrete page has to supply its own name.
            get { throw new Exception("override this"); }
        }

        protected virtual WELTETIX.TV.Channels.ChannelType ChannelType
        {
            // Selects which channels and channel lists this page works with; the base getter
            // throws.
            get { throw new Exception("override this"); }
        }

        #endregion properties

        #region INotifyPropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged only when there are subscribers, so raising it before any binding
        /// exists does nothing.
        /// </summary>
        private void OnNotityPropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion INotifyPropertyChanged

        /// <summary>
        /// Linear scan that compares Id values, not references, so a different AppChannel wrapper
        /// with the same Id still counts as present.
        /// </summary>
        private bool ContainsChannel(IChannelList channelList, int channelId)
        {
            foreach (IChannel channel in channelList.Channels)
            {
                if (channel.Id == channelId)
                {
                    return true;
                }
            }
            return false;
        }

        #region edit text events

        /// <summary>
        /// Fires after an in-place rename. The renamed object is sent to the channel manager as a
        /// channel update or as a list update, depending on its type.
        /// </summary>
        private void OnEditTextChanged(object sender, EditTextChangedEventArgs e)
        {
            try
            {
                object dataContext = ((EditTextBlock)sender).DataContext;
                if (dataContext is WELTETIX.TV.Channels.IChannel)
                {
                    App.Current.TvContext.ChannelManager.ChannelUpdate((WELTETIX.TV.Channels.IChannel)dataContext);
                }
                else if (dataContext is WELTETIX.TV.Channels.IChannelList)
                {
                    App.Current.TvContext.ChannelManager.ChannelListUpdate((WELTETIX.TV.Channels.IChannelList)dataContext);
                }
            }
            catch (Exception ex)
            {
                // Errors are only traced, so a failed update leaves the edited text on screen.
                PTrace.DERR(ex.ToString());
            }
        }

        #endregion edit text events

        #region filter channellist events

        private void OnSearchTextBoxTextChanged(object sender, TextChangedEventArgs e)
        {
            // An empty search box removes the filter completely instead of filtering with an empty
            // string.
            if (String.IsNullOrEmpty(m_SearchTextBox.Text))
            {
                m_ListBoxAllChannels.Items.Filter = null;
            }
            else
            {
                // Both sides are lower-cased with the invariant culture, so matching ignores case.
                // For example, the text "news" keeps "News 24" and hides "Sport 1".
                m_FilterText = m_SearchTextBox.Text.ToLowerInvariant();
                m_ListBoxAllChannels.Items.Filter = new Predicate<object>(FilterChannel);
            }
        }

        private bool FilterChannel(object obj)
        {
            // The cast assumes that every item in the list box is an IChannel.
            IChannel channel = (IChannel)obj;
            string channelName = channel.DisplayName.ToLowerInvariant();
            return (channelName.Contains(m_FilterText));
        }

        private bool FilterChannelList(object obj)
        {
            // Items that are not AppChannelList are hidden, and so are lists of a different
            // ChannelType.
            AppChannelList channelList = obj as AppChannelList;
            return (channelList != null) ? (channelList.Type == this.ChannelType) : false;
        }

        #endregion filter channellist events

        /// <summary>
        /// Searches all lists of every type and returns the first one whose Channels contains this
        /// exact object, or null if none does.
        /// </summary>
        private IChannelList FindParentChannellist(IChannelBase channel)
        {
            foreach (IChannelList channelList in App.Current.TvContext.ChannelLists)
            {
                if (channelList.Channels.Contains(channel))
                {
                    return channelList;
                }
            }

            return null;
        }


        private void OnNewChannelList(object sender, RoutedEventArgs e)
        {
            try
            {
                // A new list gets a unique generated name and this page's type, is added through
                // the channel manager, and then its name is put into edit mode.
                TvContext tvContext = App.Current.TvContext;

                AppChannelList channelList = new AppChannelList();
                channelList.DisplayName = tvContext.GetUniqueChannelListName();
                channelList.Type = this.ChannelType;
                tvContext.ChannelManager.ChannelListAdd(channelList);

                StartEditChannelListName(channelList.Id);
            }
            catch (Exception ex)
            {
                PTrace.DERR(ex.ToString());
            }
        }

        private void OnDeleteChannelListOrChannel(object sender, RoutedEventArgs e)
        {
            this.DeleteChannelListOrChannel();
        }

        private void OnEditChannels(object sender, RoutedEventArgs e)
        {
            // A new dialog and page are built only when none exists or the previous one is hidden
            // or closed. Otherwise the open one is shown again and restored if it was minimized.
            if (m_EditDialog == null || !m_EditDialog.IsVisible)
            {
                SettingsPageChannelsAdvanced page = new SettingsPageChannelsAdvanced();
                m_EditDialog = StandardDialog.CreateForFixedContent(Translator.Global.Localize("Settings.ChannelsAdvanced"), page, null);
                m_EditDialog.StandardDialogButtons = StandardDialogButtons.Close;
                m_EditDialog.ResizeMode = ResizeMode.CanResize;
                m_EditDialog.SizeToContent = SizeToContent.Width;
            }

            m_EditDialog.Show();
            m_EditDialog.WindowState = WindowState.Normal;
        }

        //////// start load/save stuff

        private void OnLoadChannels(object sender, RoutedEventArgs e)
        {
            // Opens a file dialog for XML files, starting in the user's personal folder, and
            // passes the chosen file to ReadSyncData.
            OpenFileDialog dialog = new OpenFileDialog();
            dialog.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            dialog.DefaultExt = ".xml";
            dialog.Filter = "XML (*.xml)|*.xml";
            dialog.FilterIndex = 1;

            bool? showDialog = dialog.ShowDialog();
            if (showDialog.GetValueOrDefault() && showDialog.HasValue)
            {
                this.ReadSyncData(dialog.FileName);
            }
        }

        private void OnSaveChannels(object sender, RoutedEventArgs e)
        {
            // The suggested file name is the localized "Settings.Channels" text, placed in the
            // personal folder.
            string defaultPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            string defaultFile = Translator.Global.Localize("Settings.Channels");

            SaveFileDialog dialog = new SaveFileDialog();
            dialog.FileName = Path.Combine(defaultPath, defaultFile);
            dialog.Filter = "XML (*.xml)|*.xml";
            dialog.FilterIndex = 1;

            bool? showDialog = dialog.ShowDialog();
            if (showDialog.GetValueOrDefault() && showDialog.HasValue)
            {
                this.WriteSyncData(dialog.FileName);
            }
        }


        /// <summary>
        /// Holds the running save operation; it is non-null from WriteSyncData until
        /// AsyncResultDone clears it.
        /// </summary>
        private IProgressiveAsyncResult m_AsyncResultWrite;

        public void WriteSyncData(string filename)
        {
            // Works as a toggle: when no write is running, one is started; when a write is already
            // running, this call stops it instead.
            if (m_AsyncResultWrite == null)
            {
                this.Progress = 0;
                this.IsWorking = true;

                // Both callbacks run on the worker thread; AsyncResultDone and SyncProgress move
                // their work to the UI thread themselves.
                AsyncCallback callback = AsyncResultDone;
                ASyncResultProgressCallback progressCallback = SyncProgress;
                var asyncResult = new ReadWriteSyncAysncResult<bool>(callback, progressCallback);
                asyncResult.DeviceManager = PublicInterface.Get<IDeviceManager>();
                asyncResult.ConfigurationManager = ConfigurationManager.Global;
                asyncResult.Configuration = App.Current.TvContext.Configuration;
                asyncResult.BasePath = filename;
                asyncResult.LogicalDisk = null;
                m_AsyncResultWrite = asyncResult;

                // The actual write runs on a thread-pool thread, so the UI stays responsive, and
                // the page is told about the end through AsyncResultDone.
                ThreadPool.QueueUserWorkItem(WriteSyncDataWorker, asyncResult);
            }
            else
            {
                m_AsyncResultWrite.Stop();
            }

        }

        /// <summary>
        /// Static, so it can only use what is stored on the async result object and not the page's
        /// own fields.
        /// </summary>
        static private void WriteSyncDataWorker(object asyncResult)
        {
            var myAsyncResult = (ReadWriteSyncAysncResult<bool>)asyncResult;

            try
            {   
                string path = Path.GetDirectoryName(myAsyncResult.BasePath);
                // Creates the target folder first when the chosen path points to a folder that
                // does not exist yet.
                if (!Directory.Exists(path)) Directory.CreateDirectory(path);
                bool success = SaveRestoreChannel.WriteDeviceChannelsAndLists(myAsyncResult, myAsyncResult.BasePath, 0, 1);
				myAsyncResult.SetAsCompleted(success, false);
			}
            catch (Exception ex)
            {
                // An exception is passed into the result instead of being thrown, so it comes out
                // in AsyncResultDone on the UI thread.
                myAsyncResult.SetAsCompleted(ex, false);
            }
        }

        /// <summary>
        /// Holds the running load operation; it is non-null from ReadSyncData until AsyncResultDone
        /// clears it.
        /// </summary>
        private IProgressiveAsyncResult m_AsyncResultRead;

        public void ReadSyncData(string filename)
        {
            // Same toggle as WriteSyncData: a second call while a load is running stops that load.
            if (m_AsyncResultRead == null)
            {
                this.Progress = 0;
                this.IsWorking = true;

                AsyncCallback callback = AsyncResultDone;
                ASyncResultProgressCallback progressCallback = SyncProgress;
                var asyncResult = new ReadWriteSyncAysncResult<bool>(callback, progressCallback);
                asyncResult.DeviceManager = PublicInterface.Get<IDeviceManager>();
                asyncResult.ConfigurationManager = ConfigurationManager.Global;
                asyncResult.Configuration = App.Current.TvContext.Configuration;
                asyncResult.BasePath = filename;
                asyncResult.LogicalDisk = null;
                m_AsyncResultRead = (IProgressiveAsyncResult) asyncResult;

                ThreadPool.QueueUserWorkItem(ReadSyncDataWorker, asyncResult);
            }
            else
            {
                m_AsyncResultRead.Stop();
            }
        }

        static private void ReadSyncDataWorker(object asyncResult)
        {
            var myAsyncResult = (ReadWriteSyncAysncResult<bool>)asyncResult;
            try
            {
                // Its result and any exception go into the async result in the same way as in
                // WriteSyncDataWorker.
                bool success = RestoreChannelXml.ReadDeviceChannelsAndLists(myAsyncResult, myAsyncResult.BasePath, 0, 1);
				myAsyncResult.SetAsCompleted(success, false);
			}
            catch (Exception ex)
            {
                myAsyncResult.SetAsCompleted(ex, false);
            }
        }

        private void AsyncResultDone(IAsyncResult asyncResult)
        {
            // When called from the worker thread, this method queues itself on the UI dispatcher
            // and returns, so the code below always runs on the UI thread.
            if (!this.Dispatcher.CheckAccess())
            {
                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new AsyncCallback(AsyncResultDone), asyncResult);
                return;
            }

            try
            {
                // Any exception that comes out of EndInvoke, including one stored by the worker,
                // is shown to the user as a message box.
                var realAsyncResult = (ProgressiveAsyncResult<bool>)asyncResult;
                realAsyncResult.EndInvoke();
            }
            catch (Exception ex)
            {
                WELTETIX.WPFCore.MessageBox.Show(ControlHelper.GetWindowForFocusedElement(), ex.Message, Translator.Global.Localize("Error"));
            }

            // The finished result is matched by reference to clear the correct field, so the next
            // call to ReadSyncData or WriteSyncData starts new work instead of stopping old work.
            // Both operations share one IsWorking flag.
            if (asyncResult == m_AsyncResultRead)
            {
                m_AsyncResultRead = null;
                this.IsWorking = false;
            }

            if (asyncResult == m_AsyncResultWrite)
            {
                m_AsyncResultWrite = null;
                this.IsWorking = false;
            }
        }

        private void SyncProgress(IProgressiveAsyncResult sender, double progress, object data)
        {
            // Progress reports come from the worker thread and are sent to the UI thread, because
            // a dependency property can only be set on its own thread.
            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new EventHandlerT<double>(delegate(double aProgress)
            {
                this.Progress = aProgress;
            }), progress);
        }

        /// <summary>
        /// Progress and IsWorking are dependency properties, starting at 0.0 and false, so the XAML
        /// can bind progress display and busy state to them.
        /// </summary>
        public static readonly DependencyProperty ProgressProperty = DependencyProperty.Register("Progress", typeof(double), typeof(SettingsPageChannels), new UIPropertyMetadata(0.0));
        public double Progress
        {
            set { this.SetValue(ProgressProperty, value); }
            get { return (double)this.GetValue(ProgressProperty); }
        }

        public static readonly DependencyProperty IsWorkingProperty = DependencyProperty.Register("IsWorking", typeof(bool), typeof(SettingsPageChannels), new UIPropertyMetadata(false));
        public bool IsWorking
        {
            set { this.SetValue(IsWorkingProperty, value); }
            get { return (bool)this.GetValue(IsWorkingProperty); }
        }

        //////// end load/save stuff

        private void OnTreeViewChannelListCanDrag(object sender, CanDragEventArgs e)
        {
            // Only tree items that hold a channel can be dragged; list nodes and anything that is
            // not a TreeViewItem are refused.
            e.Handled = true;

            TreeViewItem vii = e.RelatedSource as TreeViewItem;
            e.CanDrag = (vii != null) ? (vii.DataContext is IChannel) : false;
        }

        /// <summary>
        /// Random format names for each instance, used to carry the dragged channel and its source
        /// list on the drag data without clashing with the "IChannel" format.
        /// </summary>
        private readonly string _InternalOriginalSourceItem = "SourceItem_" + Guid.NewGuid().ToString();
        private readonly string _InternalOriginalSourceList = "SourceList_" + Guid.NewGuid().ToString();

        private void OnTreeViewDraggingBegin(object sender, DraggingEventArgs e)
        {
            // Stores the dragged channel and the DataContext of the nearest ItemsControl above it,
            // which is expected to be its list. OnTreeViewDraggingEnd reads both back.
            TreeViewItem vii = e.RelatedSource as TreeViewItem;
            if (vii == null) return;

            if (vii.DataContext is IChannel)
            {
                e.DataObject.SetData(_InternalOriginalSourceItem, vii.DataContext);

                ItemsControl parent = VisualTree.FindAssignableParent<ItemsControl>(vii);
                if (parent != null)
                    e.DataObject.SetData(_InternalOriginalSourceList, parent.DataContext);
            }
        }

        public void OnTreeViewDraggingEnd(object sender, DraggingEventArgs e)
        {
            // After a drag that was not cancelled, renumbers the affected range of the list that
            // holds the item. A drop onto a list node expands that node.
            if (e.Canceled) return;

            TreeViewItem vii = e.RelatedSource as TreeViewItem;
            if (vii == null) return;

            IChannelList targetChannelList = null;
            int targetIndex = -1;
            int originalIndex = -1;

            if (vii.DataContext is IChannelList)
            {
                targetChannelList = vii.DataContext as IChannelList;
                vii.IsExpanded = true;
            }
            else if (vii.DataContext is IChannel)
            {
                // When the item sits under an ItemsControl, the range runs from the channel's
                // stored list index to its current position in the visual order.
                ItemsControl parent = VisualTree.FindAssignableParent<ItemsControl>(vii);
                if (parent != null)
                {
                    targetChannelList = parent.DataContext as IChannelList;
                    originalIndex = ((IChannel)vii.DataContext).ChannelListIndex;
                    targetIndex = parent.ItemContainerGenerator.IndexFromContainer(vii);
                }
                else
                {
                    // When there is no such parent, the list is found by searching, and the range
                    // runs from the channel's index to the end of that list.
                    IChannelBase originalChannel = vii.DataContext as IChannelBase;
                    targetChannelList = this.FindParentChannellist(originalChannel);
                    if (targetChannelList != null && targetChannelList.Count > 0)
                    {
                        originalIndex = targetChannelList.IndexOf(originalChannel.Id);
                        targetIndex = targetChannelList.Count - 1;
                    }

                    // since the original code (see: TreeViewChannelListsCanDropInternal) is a little bit erratic
                    // when it come to (not fully resolved) DropData for TreeViewItems that contain a Data-item of IChannelList
                    // we are going to do a sanity check 

                    IChannelList originalSourceList = e.DataObject.GetData(_InternalOriginalSourceList) as IChannelList;
                    // The source list is also renumbered from the dragged channel's old index to
                    // its end, or from 0 when the dragged item was not stored.
                    if (originalSourceList != null && originalSourceList.Count > 0)
                    {
                        IChannel originalItem = e.DataObject.GetData(_InternalOriginalSourceItem) as IChannel;
                        int originalItemCHannelListIndex = (originalItem != null) ? originalItem.ChannelListIndex : 0;
                        originalSourceList.UpdateListIndex(originalItemCHannelListIndex, originalSourceList.Count - 1);
                    }
                }
            }

            if (targetChannelList != null)
            {
                // The two indexes are sorted so that originalIndex is never larger than
                // targetIndex. For example, moving a channel from index 5 to index 2 gives the
                // range 2 to 5.
                if (originalIndex > targetIndex)
                {
                    // swap
                    int temp = originalIndex;
                    originalIndex = targetIndex;
                    targetIndex = temp;
                }
                
                // A target node that is a list leaves both indexes at -1. They become 0 and Count
                // - 1, so the whole list is renumbered.
                if (originalIndex < 0)
                    originalIndex = 0;
                
                if (targetIndex < 0 || targetIndex >= targetChannelList.Count)
                    targetIndex = targetChannelList.Count - 1;
                
                targetChannelList.UpdateListIndex(originalIndex, targetIndex);
            }
        }

        private void OnTreeViewChannelListsCanDropInternal(object sender, DropEventArgs e)
        {
            // Limits where a drop inside the tree can land. On a channel only insert before or
            // after is allowed, with before as the default. On a list node only Into is allowed.
            // Anything else gets no drop.
            TreeViewItem vii = e.RelatedTarget as TreeViewItem;
            if (vii != null)
            {
                if (vii.DataContext is IChannel)
                {
                    e.DropFlags &= ~DropFlags.Into;
                    if (e.DropFlags == DropFlags.None)
                        e.DropFlags = DropFlags.InsertBefore;
                }
                else if (vii.DataContext is IChannelList)
                {
                    e.DropFlags &= DropFlags.Into;
                }
            }
            else
            {
                e.DropFlags = DropFlags.None;
            }

            if (e.DropFlags != DropFlags.None)
            {
                TreeViewItem tvi;
                object originalDataItem;
                IList originalDataItems;
                IList targetDataItems;

                int index;

                WELTETIX.WPFCore.TreeView tView = (WELTETIX.WPFCore.TreeView)sender;
                tView.ResolveDropData(e, out tvi, out originalDataItem, out originalDataItems, out targetDataItems, out index);

                // if source and target are not zero then do some "extra" sanity checks
                if (originalDataItem != null && originalDataItems != null && targetDataItems != null && !(targetDataItems is ObservableChannelListsList))
                {
                    if (originalDataItems == targetDataItems)
                    {
                        // moving withing the same list
                        // can move, but not copy
                        e.DragEventArgs.Effects &= DragDropEffects.Move;
                    }
                    else if (originalDataItems != targetDataItems)
                    {
                        // moving from list A to B, can't move or copy item twice

                        bool found = false;
                        // Between two lists, the drop is refused when the target list already
                        // holds a channel with the same Id.
                        int id = ((WELTETIX.TV.Channels.IChannel)originalDataItem).Id;
                        foreach (WELTETIX.TV.Channels.IChannel dataItem in targetDataItems)
                        {
                            if (id == dataItem.Id)
                            {
                                found = true;
                                break;
                            }
                        }

                        if (found)
                        {
                            e.DropFlags = DropFlags.None;
                        }
                    }
                        
                    DropManager.SetupDragDropEffects(e.DragEventArgs);
                }
            }

            e.Handled = true;
            // The visual feedback always shows the final flags, and a drop with no flags also gets
            // the no-drop cursor effect.
            e.FeedbackDropFlags = e.DropFlags;

            if (e.DropFlags == DropFlags.None)
            {
                e.DragEventArgs.Effects = DragDropEffects.None;
            }
        }

        private void OnTreeViewChannelListsCanDrop(object sender, DropEventArgs e)
        {
            e.Handled = true;

            // Data without the "IChannel" format gets no drag effect. The flags below are still
            // narrowed by the same rules as for internal drops.
            if (!e.DragEventArgs.Data.GetDataPresent("IChannel"))
            {
                e.DragEventArgs.Effects = DragDropEffects.None;
            }

            TreeViewItem vii = e.RelatedTarget as TreeViewItem;
            if (vii != null)
            {
                // don't allow a move to a IChannel or IChannelList; just into or none
                if (vii.DataContext is IChannel)
                {
                    e.DropFlags &= ~DropFlags.Into;
                    if (e.DropFlags == DropFlags.None)
                        e.DropFlags = DropFlags.InsertBefore;
                    e.FeedbackDropFlags = e.DropFlags;
                }
                else if (vii.DataContext is IChannelList)
                {
                    e.DropFlags &= DropFlags.Into;
                    e.FeedbackDropFlags &= DropFlags.Into;
                }
            }
        }

        private void OnTreeViewChannelListsDropped(object sender, DropEventArgs e)
        {
            // Handles drops from outside and inside the tree. NewList builds a new list from the
            // dropped channels. Otherwise channels go into the target list, or before or after a
            // channel in it.
            PTrace.D2("OnTreeViewChannelListsDropped( sender={0})", sender.ToString());

            e.Handled = true;
            IList list = e.DragEventArgs.Data.GetData("IChannel") as IList;

            if (e.DropFlags == DropFlags.NewList)
            {
                // add new list at end of tree
                try
                {
                    TvContext tvContext = App.Current.TvContext;

                    // Each dropped channel is wrapped in a new AppChannel, so the new list does
                    // not share channel objects with the list they came from.
                    AppChannelList newList = new AppChannelList(tvContext.ChannelManager);
                    newList.DisplayName = tvContext.GetUniqueChannelListName();
                    newList.Type = this.ChannelType;
                    IList<IChannelBase> channels = newList.Channels;
                    if (list != null)
                    {
                        foreach (IChannel channel in list)
                            channels.Add(new AppChannel(channel));
                    }
                    // Both update flags are set before ChannelListAdd, so the list and the channel
                    // manager keep each other in step after it is registered.
                    newList.UpdateToChannelManager = true;
                    newList.UpdateFromChannelManager = true;

                    tvContext.ChannelManager.ChannelListAdd(newList);

                    StartEditChannelListName(newList.Id);
                }
                catch (Exception ex)
                {
                    PTrace.DERR(ex.ToString());
                }
                return;
            }

            TreeViewItem parentTVI = e.RelatedTarget as TreeViewItem;
            if (parentTVI == null)
                return;

            IChannelList targetChannelList = null;
            int targetIndex = -1;
            if (parentTVI.DataContext is IChannelList)
            {
                targetChannelList = parentTVI.DataContext as IChannelList;
                parentTVI.IsExpanded = true;
            }
            else if (parentTVI.DataContext is IChannel)
            {
                ItemsControl parent = VisualTree.FindAssignableParent<ItemsControl>(parentTVI);
                if(parent != null)
                {
                    targetChannelList = parent.DataContext as IChannelList;
                    targetIndex = parent.ItemContainerGenerator.IndexFromContainer(parentTVI);
                }
            }
            
            // Drops that cannot be tied to a list are ignored, for example a channel node with no
            // ItemsControl above it.
            if (targetChannelList == null)
                return;

            int index = 0;
            if (targetIndex < 0)
            {
                // A drop onto a list node appends the channels. index stays 0, so the whole list
                // is renumbered afterwards.
                if (list != null)
                {
                    foreach (IChannel channel in list)
                    {
                        // Channels whose Id is already in the list are skipped, so a list never
                        // holds the same channel twice.
                        if (!this.ContainsChannel(targetChannelList, channel.Id))
                        {
                            targetChannelList.Channels.Add(new AppChannel(channel));
                        }
                    }
                }
            }
            else
            {
                index = targetIndex;

                // index marks where renumbering starts, and targetIndex marks where insertion
                // starts. With InsertBefore on position 3, channels are inserted at 3 and
                // renumbering starts at 2. With InsertAfter on 3, they are inserted at 4 and
                // renumbering starts at 3.
                if (e.DropFlags == DropFlags.InsertBefore)
                {
                    if (index > 0)
                        index -= 1;
                }

                if (e.DropFlags == DropFlags.InsertAfter)
                {
                    targetIndex += 1;
                }

                if (list != null)
                {
                    foreach (IChannel channel in list)
                    {
                        if (!this.ContainsChannel(targetChannelList, channel.Id))
                        {
                            // targetIndex goes up by one after each insert, so several dropped
                            // channels keep their dropped order.
                            targetChannelList.Channels.Insert(targetIndex++, new AppChannel(channel));
                        }
                    }
                }
            }

            // Renumbers from the start index to the last channel, covering every position that the
            // insert may have moved.
            targetChannelList.UpdateListIndex(index, targetChannelList.Count - 1);
        }

        private object OnTreeViewChannelListsCloneTreeViewDataItem(object dataItem)
        {
            // The tree asks for this when it copies an item. Returning a new AppChannel gives the
            // target list its own object for the same channel.
            return new AppChannel((IChannel)dataItem);
        }

        private void OnTreeViewChannelListsKeyDown(object sender, KeyEventArgs e)
        {
            // The Delete key does the same as the delete command and marks the key as handled, so
            // the tree does not process it again.
            if (e.Key == Key.Delete)
            {
                this.DeleteChannelListOrChannel();
                e.Handled = true;
            }
        }

        private void DeleteChannelListOrChannel()
        {
            try
            {
                // A selected list is deleted through the channel manager by Id. A selected channel
                // is only removed from the list that holds it.
                object selected = m_TreeViewChannelLists.SelectedItem;
                if (selected is IChannelList)
                {
                    App.Current.TvContext.ChannelManager.ChannelListDelete(((IChannelList)selected).Id);
                }
                else if (selected is IChannel)
                {
                    IChannel channel = (IChannel)selected;

                    IChannelList channelList = this.FindParentChannellist(channel);
                    if (channelList != null)
                    {
                        channelList.Channels.Remove(channel);
                        // After removal, the positions from the removed channel's old index to the
                        // end are renumbered. For example, deleting index 2 from six channels
                        // calls UpdateListIndex(2, 4). An empty list is not renumbered.
                        if (channelList.Count > 0)
                        {
                            channelList.UpdateListIndex(channel.ChannelListIndex, channelList.Count - 1);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                PTrace.DERR(ex.ToString());
            }
        }

        private void StartEditChannelListName(int channelListId)
        {
            // Deferred at Background priority, so the tree can first create the item container for
            // a list that was just added.
            this.Dispatcher.BeginInvoke(DispatcherPriority.Background, new MethodOneParam(this.StartEditChannelListNameInvoked), channelListId);
        }

        private void StartEditChannelListNameInvoked(object id)
        {
            int channelListId = (int)id;

            IChannelList channelList = null;
            // The list is looked up again by Id, because only the Id is passed through the
            // dispatcher.
            foreach(IChannelList aChannelList in App.Current.TvContext.ChannelLists)
            {
                if (aChannelList.Id == channelListId)
                {
                    channelList = aChannelList;
                    break;
                }
            }

            if (channelList == null) return;

            // If the tree has no container for the list, for example because the filter hides it,
            // nothing is edited.
            TreeViewItem itemContainer = m_TreeViewChannelLists.ItemContainerGenerator.ContainerFromItem(channelList) as TreeViewItem;
            if (itemContainer == null) return;

            itemContainer.IsSelected = true;
            itemContainer.Focus();
            if (itemContainer.Items.Count > 0)
            {
                itemContainer.IsExpanded = true;
            }

            // Selects and focuses the node, expands it if it has channels, and switches its
            // EditTextBlock into edit mode, which leads to OnEditTextChanged after a rename.
            EditTextBlock editTb = VisualTree.FindChild<EditTextBlock>(itemContainer);
            if (editTb != null)
            {
                editTb.IsInEditMode = true;
            }
        }
    }
}
