using System;
using System.IO;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using Microsoft.Win32;
using System.Windows.Controls;

namespace WELTETIX.WPFCore
{
    /// <summary>
    /// The template part is optional. Without it the path is stored but not shown through the
    /// converter.
    /// </summary>
    [TemplatePart(Name = "PART_EditTextControl", Type = typeof(EditTextControl))]
    public class FilePathControl : Control
    {
        #region Commands
        /// <summary>
        /// Raised from the template, for example by the browse button; the class command binding
        /// routes it to OnBrowseForPath.
        /// </summary>
        public static readonly RoutedCommand ShowPathSelectDialogCommand =
            new RoutedCommand("ShowPathSelectDialog", typeof(FilePathControl));
        #endregion

        #region Dependency properties
        /// <summary>
        /// Identifies the Title dependency property.
        /// This dependency property defines the title of the file path control, shown in front of the file path.
        /// </summary>
        public static readonly DependencyProperty TitleProperty = DependencyProperty.Register("Title", typeof(string), typeof(FilePathControl), new UIPropertyMetadata(null));

        /// <summary>
        /// Identifies the TitleWidth dependency property.
        /// This dependency property defines the title width of the file path control, shown in front of the file path.
        /// </summary>
        public static readonly DependencyProperty TitleWidthProperty = DependencyProperty.Register("TitleWidth", typeof(double), typeof(FilePathControl), new UIPropertyMetadata(0.0));

        /// <summary>
        /// Identifies the TitleTextAlignment dependency property.
        /// This dependency property defines the title text alignment of the file path control, shown in front of the file path.
        /// </summary>
        public static readonly DependencyProperty TitleTextAlignmentProperty = DependencyProperty.Register("TitleTextAlignment", typeof(TextAlignment), typeof(FilePathControl), new UIPropertyMetadata(TextAlignment.Left));

        /// <summary>
        /// Identifies the Path dependency property.
        /// This dependency property defines the path, shown in front of this file path control.
        /// </summary>
        public static readonly DependencyProperty PathProperty = DependencyProperty.Register("Path", typeof(string), typeof(FilePathControl), new FrameworkPropertyMetadata(string.Empty, System.Windows.FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, null, null, true,
                                                              System.Windows.Data.UpdateSourceTrigger.PropertyChanged));

        /// <summary>
        /// Identifies the IsFolderSelect dependency property.
        /// If other than <b>false</b>, the button opens a dialog with which a user can specify a folder.
        /// </summary>
        public static readonly DependencyProperty IsFolderSelectProperty = DependencyProperty.Register(
            "IsFolderSelect", typeof(bool), typeof(FilePathControl), new FrameworkPropertyMetadata(false, OnIsFolderSelectChanged));

        /// <summary>
        /// Identifies the IsReadOnly dependency property.
        /// If other than <b>false</b>, the button is disabled.
        /// </summary>
        public static readonly DependencyProperty IsReadOnlyProperty = DependencyProperty.Register(
            "IsReadOnly", typeof(bool), typeof(FilePathControl), new UIPropertyMetadata(false));

        /// <summary>
        /// Gets or sets the title of the file path control, shown in front of the file path.
        /// </summary>
        public string Title
        {
            get { return (string)GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }

        /// <summary>
        /// Gets or sets the title width of the file path control, shown in front of the file path.
        /// </summary>
        public double TitleWidth
        {
            get { return (double)GetValue(TitleWidthProperty); }
            set { SetValue(TitleWidthProperty, value); }
        }

        /// <summary>
        /// Gets or sets the title text alignment of the file path control, shown in front of the file path.
        /// </summary>
        public TextAlignment TitleTextAlignment
        {
            get { return (TextAlignment)GetValue(TitleTextAlignmentProperty); }
            set { SetValue(TitleTextAlignmentProperty, value); }
        }

        /// <summary>
        /// Gets or sets the path, shown in front of this file path control.
        /// </summary>
        public string Path
        {
            get { return (string)GetValue(PathProperty); }
            set { SetValue(PathProperty, value); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the button opens a dialog with which a user can 
        /// specify a folder.
        /// </summary>
        public bool IsFolderSelect
        {
            get { return (bool)GetValue(IsFolderSelectProperty); }
            set { SetValue(IsFolderSelectProperty, value); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the button is disabled or not.
        /// </summary>
        public bool IsReadOnly
        {
            get { return (bool)GetValue(IsReadOnlyProperty); }
            set { SetValue(IsReadOnlyProperty, value); }
        }
        #endregion

        #region Events
        /// <summary>
        /// Occurs when the file is requested to be opened.
        /// </summary>
        public event RoutedEventHandler BrowseForPath;
        #endregion

        static FilePathControl()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(FilePathControl), new FrameworkPropertyMetadata(typeof(FilePathControl)));
            // Class bindings apply to every instance, so the template does not need its own
            // CommandBinding for the browse command.
            CommandManager.RegisterClassCommandBinding(typeof(FilePathControl),
                new CommandBinding(ShowPathSelectDialogCommand, OnExecuteShowPathSelectDialog));
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // Looked up again on every template change; the display binding is rebuilt against the
            // new part.
            m_EditTextControl = GetTemplateChild("PART_EditTextControl") as EditTextControl;
            UpdatePathBinding();
        }

        #region Static handlers
        private static void OnExecuteShowPathSelectDialog(
            object sender, ExecutedRoutedEventArgs e)
        {
            // Class command handlers are invoked with the FilePathControl itself as sender.
            FilePathControl uc = (FilePathControl)sender;

            uc.OnBrowseForPath();
        }
        #endregion

        #region Event raising
        /// <summary>
        /// Subscribers to BrowseForPath get the first chance. Setting Handled suppresses the
        /// built-in dialogs completely and leaves Path to the handler.
        /// </summary>
        protected virtual void OnBrowseForPath()
        {
            // Guards against a second dialog while one is open, for example when the command fires
            // again during the modal loop.
            if (m_IsBrowsing)
                return;

            if (BrowseForPath != null)
            {
                RoutedEventArgs args = new RoutedEventArgs();
                BrowseForPath(this, args);

                if (args.Handled)
                    return;
            }

            // Set only after the event, so the guard covers the built-in dialogs and not a
            // subscriber's own UI.
            m_IsBrowsing = true;

            if (IsFolderSelect)
            {
                FolderBrowserDialog fd = new FolderBrowserDialog();
                // The dialog starts from the current Path. Path is replaced only on confirmation
                // and only if the chosen folder still exists.
                fd.SelectedPath = Path;
                bool? result = fd.ShowDialog(Window.GetWindow(this));
                if (result.HasValue && result.Value)
                {
                    if (Directory.Exists(fd.SelectedPath))
                    {
                        Path = fd.SelectedPath;
                    }
                }
            }
            else
            {
                OpenFileDialog fd = new OpenFileDialog();
                // Preloads the current path. CheckFileExists and CheckPathExists make the dialog
                // refuse missing entries, and File.Exists checks again before Path is overwritten.
                fd.FileName = Path;
                fd.CheckFileExists = true;
                fd.CheckPathExists = true;
                fd.DefaultExt = "";
                fd.Filter = "All |*.*";
                bool? result = fd.ShowDialog();
                if (result == true)
                {
                    if ((result == true) && (File.Exists(fd.FileName)))
                    {
                        Path = fd.FileName;
                    }
                }
            }

            m_IsBrowsing = false;
        }
        #endregion

        #region Other event handlers
        /// <summary>
        /// Switching between file and folder mode rebuilds the display binding.
        /// </summary>
        private static void OnIsFolderSelectChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
        {
            FilePathControl control = (FilePathControl) dependencyObject;

            control.UpdatePathBinding();
        }
        #endregion

        #region Misc
        private void UpdatePathBinding()
        {
            if (m_EditTextControl != null)
            {
                // The edit part shows Path through FilePathDisplayNameConverter, so the displayed
                // text can differ from the stored path.
                Binding pathBinding = new Binding();
                pathBinding.Source = this;
                pathBinding.Path = new PropertyPath("Path");
                pathBinding.Converter = new FilePathDisplayNameConverter();

                m_EditTextControl.SetBinding(EditTextControl.TextProperty, pathBinding);
            }
        }
        #endregion

        #region Member fields

        private EditTextControl m_EditTextControl;

        /// <summary>
        /// True only while a built-in dialog is open.
        /// </summary>
        private bool m_IsBrowsing;
        #endregion
    }
}
