/*
 * Shows the teletext page of the channel playing in a TV window and lets the user move through it.
 * A TeletextManager, also used as DataContext, takes the VBI decoder and channel from the TV
 * window's PvrMediaPlayer. Its PropertyChanged events are moved onto the UI thread, where each new
 * page bitmap becomes a WPF image and the subpage buttons are rebuilt. Navigation comes from
 * buttons, mouse wheel over the page boxes, typed digits through an InputCommandHandler,
 * table-of-contents clicks, and clicks on the page image. Image clicks map the mouse onto a 40 by
 * 26 character grid to find page numbers, quick links or web and mail addresses. Closing this
 * window or the TV window unhooks the handlers and disposes the manager; a small converter at the
 * end turns closed-caption colors into names.
 */
using System;
using System.Drawing.Imaging;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using Microsoft.Win32;
using WELTETIX.Translation;
using WELTETIX.TV;
using WELTETIX.TV.Channels;
using WELTETIX.TV.Teletext;
using WELTETIX.WPFCore;
using Point = System.Windows.Point;

namespace TvApp
{
    public partial class TeletextWindow : WELTETIX.WPFCore.Window
    {
        /// <summary>
        /// Hooks all events and localizes before assigning TvWindow last, so the manager and its
        /// PropertyChanged handler already exist when UpdateVbiDecoder first sets page 100. The
        /// input handler only gets this window as its destination later, in OnLoaded.
        /// </summary>
        public TeletextWindow(TvWindow tvWindow)
            : base()
        {
            InitializeComponent();

            m_TeletextManager = new TeletextManager();
            m_TeletextManager.PropertyChanged += OnTeletextPropertyChanged;

            m_InputCommandHandler = new InputCommandHandler();
            // Teletext page numbers have three digits, so typed input is capped at three
            // characters.
            m_InputCommandHandler.MaxInput = 3;

            // Both page boxes accept only digit keys.
            m_TextBoxPage.KeyFilter = RegularExpression.CreateKeyDigits();
            m_TextBoxSubPage.KeyFilter = RegularExpression.CreateKeyDigits();

            m_TextBoxPage.MouseWheel += OnPageMouseWheel;
            m_TextBoxSubPage.MouseWheel += OnSubPageMouseWheel;
            m_TreeView.PreviewMouseDown += OnTreeViewPreviewMouseDown;
            m_Image.MouseMove += OnImageMouseMove;
            m_Image.MouseLeftButtonDown += OnImageMouseLeftButtonDown;
            // OverrideCursor applies to the whole application, so leaving the image must drop the
            // hand cursor that OnImageMouseMove may have set.
            m_Image.MouseLeave += (s, args) => Mouse.OverrideCursor = null;

            DataContext = m_TeletextManager;
            Loaded += OnLoaded;

            // Subscribing and then calling once sets the texts for the current culture right away;
            // OnClosed removes the subscription.
            Translator.Global.CultureChanged += OnLocalize;
            OnLocalize(Translator.Global.CurrentCulture);

            TvWindow = tvWindow;
        }

        /// <summary>
        /// Unhooks Closed and the player's PropertyChanged from the old window before hooking the
        /// new one, so only one TV window drives this view. Only a PvrMediaPlayer supplies a VBI
        /// decoder; with another player type the manager keeps whatever decoder it had. Assigning
        /// the same window again does nothing.
        /// </summary>
        public TvWindow TvWindow
        {
            get { return m_TvWindow; }
            set
            {
                if (m_TvWindow != value)
                {
                    if (m_TvWindow != null)
                    {
                        m_TvWindow.Closed -= OnTvWindowClosed;
                        if (m_TvWindow.MainMediaPlayer is PvrMediaPlayer)
                        {
                            var player = m_TvWindow.MainMediaPlayer as PvrMediaPlayer;
                            player.PropertyChanged -= OnPlayerPropertyChanged;
                        }
                    }
                    m_TvWindow = value;
                    if (m_TvWindow != null)
                    {
                        m_TvWindow.Closed += OnTvWindowClosed;
                        if (m_TvWindow.MainMediaPlayer is PvrMediaPlayer)
                        {
                            var player = m_TvWindow.MainMediaPlayer as PvrMediaPlayer;
                            UpdateVbiDecoder(player);
                            player.PropertyChanged += OnPlayerPropertyChanged;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Clearing TvWindow first removes the handlers; OnClosed then assigns null again, which
        /// the setter ignores.
        /// </summary>
        void OnTvWindowClosed(object sender, EventArgs e)
        {
            TvWindow = null;
            Close();
        }

        /// <summary>
        /// Retargets the manager at the player's decoder and current source and restarts at page
        /// 100. A source that is not an IDeviceChannel leaves Channel null, which the save dialog
        /// handles with an empty name.
        /// </summary>
        void UpdateVbiDecoder(PvrMediaPlayer player)
        {
            m_TeletextManager.VbiDecoder = player.VbiDecoder;
            m_TeletextManager.Channel = player.CurrentSource as IDeviceChannel;
            m_TeletextManager.PageNumber = 100;
        }

        protected override void OnActivated(EventArgs e)
        {
            base.OnActivated(e);
            App.Current.LastActiveUIEmement = this;
        }

        /// <summary>
        /// Undoes the setup from the constructor and OnLoaded. Nulling m_TeletextManager makes a
        /// late queued call to OnTeletextPropertyChanged return early.
        /// </summary>
        protected override void OnClosed(EventArgs e)
        {
            TvWindow = null;
            Translator.Global.CultureChanged -= OnLocalize;
            Mouse.OverrideCursor = null;
            if (m_InputCommandHandler != null)
            {
                m_InputCommandHandler.PropertyChanged -= OnInputCommandPropertyChanged;
                m_InputCommandHandler.SetDestination(null);
                m_InputCommandHandler = null;
            }
            if (m_TeletextManager != null)
            {
                m_TeletextManager.PropertyChanged -= OnTeletextPropertyChanged;
                m_TeletextManager.Dispose();
                m_TeletextManager = null;
            }
            base.OnClosed(e);
        }

        void OnLoaded(object sender, RoutedEventArgs e)
        {
            App app = App.Current;
            if (app != null)
            {
                // Keeps the window's DisableScreenSaverProperty bound to the app setting of the
                // same name.
                ControlHelper.SetBinding(app.SettingsBag, "DisableScreenSaver", this, DisableScreenSaverProperty);
            }
            // Keyboard input is routed to this window only once it is loaded, and its property
            // events are handled from then on.
            m_InputCommandHandler.SetDestination(this);
            m_InputCommandHandler.PropertyChanged += OnInputCommandPropertyChanged;

            // At Background priority this runs after the first layout, so the size from that
            // layout is kept and later resizing scales the image uniformly.
            Dispatcher.BeginInvoke(DispatcherPriority.Background, new MethodNoParam(DontSizeToContent));
        }

        void DontSizeToContent()
        {
            SizeToContent = SizeToContent.Manual;
            m_Image.Stretch = Stretch.Uniform;
        }

        void OnLocalize(System.Globalization.CultureInfo culture)
        {
            ITranslator trans = Translator.Global;

            // Title reads as the teletext caption, a dash, then the app caption.
            Title = string.Format("{0} - {1}",
                Translator.Global.Localize("Teletext.Caption"),
                Translator.Global.Localize("App.Caption"));
            m_ButtonTOC.Content = trans.Localize("Teletext.TOC");
            m_LabelPage.Content = trans.Localize("Teletext.Page");
            m_LabelSubPage.Content = trans.Localize("Teletext.Subpage");
            m_ButtonSave.Content = trans.Localize("Teletext.Save");
        }

        /// <summary>
        /// Stops at page 100 instead of wrapping, so 100 stays 100.
        /// </summary>
        void OnButtonPrevPage_Click(object sender, RoutedEventArgs e)
        {
            int pageNumber = m_TeletextManager.PageNumber - 1;
            if (pageNumber < 100)
            {
                pageNumber = 100;
            }
            m_TeletextManager.PageNumber = pageNumber;
        }

        /// <summary>
        /// Stops at page 899 instead of wrapping.
        /// </summary>
        void OnButtonNextPage_Click(object sender, RoutedEventArgs e)
        {
            int pageNumber = m_TeletextManager.PageNumber + 1;
            if (pageNumber > 899)
            {
                pageNumber = 899;
            }
            m_TeletextManager.PageNumber = pageNumber;
        }

        void OnButtonSubPage_Click(object sender, RoutedEventArgs e)
        {
            var button = sender as Button;
            // Tag holds the 1-based subpage index given to the button when it was built in
            // OnTeletextPropertyChanged.
            m_TeletextManager.SubPageNumber = (int)button.Tag;
        }

        /// <summary>
        /// Offers a file in the user's Pictures folder named from channel, page-subpage and a
        /// yyyy-MM-dd HH-mm-ss timestamp, cleaned by ValidateFilename. A .txt choice writes the
        /// page characters, any other choice saves the page bitmap.
        /// </summary>
        void OnButtonSave_Click(object sender, RoutedEventArgs e)
        {
            var saveFileDialog = new SaveFileDialog();
            string folderPath = Environment.GetFolderPath(Environment.SpecialFolder.MyPictures);
            string filename = string.Format("{0} {1}-{2} {3}",
                m_TeletextManager.Channel != null ? m_TeletextManager.Channel.DisplayName : string.Empty,
                m_TeletextManager.PageNumber,
                m_TeletextManager.SubPageNumber,
                DateTime.Now.ToString("yyyy-MM-dd HH-mm-ss"));
            filename = WELTETIX.Misc.IO.FileHelper.ValidateFilename(filename);
            saveFileDialog.FileName = Path.Combine(folderPath, filename);
            saveFileDialog.Filter = "BMP (*.bmp)|*.bmp|GIF (*.gif)|*.gif|JPEG (*.jpg)|*.jpg|PNG (*.png)|*.png|TIFF (*.tif)|*.tif|Text (*.txt)|*.txt";
            // FilterIndex counts from 1, so 3 preselects JPEG.
            saveFileDialog.FilterIndex = 3;
            bool? flag = saveFileDialog.ShowDialog();
            if (flag.GetValueOrDefault() && flag.HasValue)
            {
                if (saveFileDialog.FileName.EndsWith(".txt"))
                {
                    using (var textWriter = new StreamWriter(saveFileDialog.FileName))
                    {
                        // Characters is a flat row-major list with 40 cells per row; a line break
                        // after every 40th character writes one text line per teletext row, so row
                        // r is cells r*40 to r*40+39.
                        int num1 = 0;
                        foreach (var teletextChar in m_TeletextManager.Page.Characters)
                        {
                            textWriter.Write(teletextChar.WideChar);
                            if ((++num1) % 40 == 0)
                            {
                                textWriter.Write(Environment.NewLine);
                                num1 = 0;
                            }
                        }
                    }
                }
                else
                {
                    // The GDI+ bitmap is saved in the format matching the chosen extension.
                    m_TeletextManager.PageBitmap.Save(
                        saveFileDialog.FileName, GetImageFormat(saveFileDialog.FileName));
                }
            }
        }

        /// <summary>
        /// Compares the lower-cased extension; an unknown or missing extension falls back to PNG.
        /// </summary>
        ImageFormat GetImageFormat(string filename)
        {
            string ext = Path.GetExtension(filename).ToLower();
            switch (ext)
            {
                case ".bmp":
                    return ImageFormat.Bmp;
                case ".gif":
                    return ImageFormat.Gif;
                case ".jpg":
                    return ImageFormat.Jpeg;
                case ".png":
                    return ImageFormat.Png;
                case ".tif":
                    return ImageFormat.Tiff;
                default:
                    return ImageFormat.Png;
            }
        }

        void OnPageMouseWheel(object sender, MouseWheelEventArgs e)
        {
            // Only the sign of Delta counts, so each wheel event moves exactly one page whatever
            // its size; the result is clamped to 100..899 and a Delta of 0 changes nothing.
            int pageNumber = m_TeletextManager.PageNumber + Math.Sign(e.Delta);
            if(pageNumber < 100)
            {
                pageNumber = 100;
            }
            if (pageNumber > 899)
            {
                pageNumber = 899;
            }
            m_TeletextManager.PageNumber = pageNumber;
        }

        /// <summary>
        /// Unlike the page wheel this wraps: with 3 subpages, scrolling up from 3 gives 1 and down
        /// from 1 gives 3. With no subpages the wheel does nothing.
        /// </summary>
        void OnSubPageMouseWheel(object sender, MouseWheelEventArgs e)
        {
            if (m_TeletextManager.SubPageCount == 0)
            {
                return;
            }
            int subpageNumber = m_TeletextManager.SubPageNumber + Math.Sign(e.Delta);
            if (subpageNumber < 1)
            {
                subpageNumber = m_TeletextManager.SubPageCount;
            }
            if (subpageNumber > m_TeletextManager.SubPageCount)
            {
                subpageNumber = 1;
            }
            m_TeletextManager.SubPageNumber = subpageNumber;
        }

        void OnTreeViewPreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Only clicks on an item's text count; PreviewMouseDown sees them before the tree
            // itself handles the click.
            if (!(e.OriginalSource is TextBlock))
            {
                return;
            }
            var treeViewItem = VisualTree.FindAssignableParent<TreeViewItem>(
                e.OriginalSource as DependencyObject, true);
            if (treeViewItem != null)
            {
                treeViewItem.IsSelected = true;
                var menuItem = treeViewItem.DataContext as TeletextMenuItem;
                if (menuItem != null)
                {
                    // The menu item stores its page in BCD form, so it is passed through
                    // PageNumberBCD.
                    m_TeletextManager.PageNumberBCD = menuItem.Page;
                }
            }
        }

        /// <summary>
        /// Shows the hand cursor wherever a left click would act: first a page link, otherwise a
        /// hyperlink in the text run under the mouse.
        /// </summary>
        void OnImageMouseMove(object sender, MouseEventArgs e)
        {
            int col;
            int row;
            MousePos2ColRow(e.GetPosition(m_Image), out col, out row);
            int pageNumber = GetPageNumber(col, row);
            if (pageNumber != -1)
            {
                Mouse.OverrideCursor = Cursors.Hand;
            }
            else
            {
                string url = GetHyperlink(col, row);
                if (url != null)
                {
                    Mouse.OverrideCursor = Cursors.Hand;
                }
                else
                {
                    Mouse.OverrideCursor = null;
                }
            }
        }

        /// <summary>
        /// A page link takes precedence over a hyperlink. Only absolute http or mailto URIs are
        /// passed to Process.Start, and any exception from it is swallowed.
        /// </summary>
        void OnImageMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            int col;
            int row;
            MousePos2ColRow(e.GetPosition(m_Image), out col, out row);
            int pageNumber = GetPageNumber(col, row);
            if (pageNumber != -1)
            {
                m_TeletextManager.PageNumber = pageNumber;
                return;
            }
            string url = GetHyperlink(col, row);
            Uri uri;
            if (url != null && Uri.TryCreate(url, UriKind.Absolute, out uri) &&
                (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeMailto))
            {
                try
                {
                    System.Diagnostics.Process.Start(url);
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Returns the page a grid cell links to, or -1. In row 0 only column 0 links, to page 100.
        /// Row 24 resolves the four quick links by color; any other row needs a run of exactly
        /// three digit codes around the cell.
        /// </summary>
        int GetPageNumber(int col, int row)
        {
            if (m_TeletextManager == null || m_TeletextManager.Page == null ||
                row == 0 && col != 0)
            {
                return -1;
            }
            if (row == 0)
            {
                return 100;
            }

            // Row 2, column 5 gives index 2*40+5 = 85.
            int x = row * 40 + col;
            var teletextChar = m_TeletextManager.Page.Characters[x];
            if (row == 24)
            {
                // Get quick links to other pages
                if (teletextChar.Code == 0 || m_TeletextManager.Page.QuickLinks.Length < 4)
                {
                    return -1;
                }
                // Each of the four foreground color values selects one of the first four quick
                // links, whose BCD page Bcd2Dec turns into a decimal number. Blank cells and pages
                // with fewer than four links were already rejected; other colors fall through to
                // -1.
                switch (teletextChar.ForegroundColor)
                {
                    case 0x0F0F0000:
                        return TeletextDecoder.Bcd2Dec(
                            m_TeletextManager.Page.QuickLinks[0].Page);
                    case 0x0F000F00:
                        return TeletextDecoder.Bcd2Dec(
                            m_TeletextManager.Page.QuickLinks[1].Page);
                    case 0x0F0F0F00:
                        return TeletextDecoder.Bcd2Dec(
                            m_TeletextManager.Page.QuickLinks[2].Page);
                    case 0x0F000F0F:
                        return TeletextDecoder.Bcd2Dec(
                            m_TeletextManager.Page.QuickLinks[3].Page);
                    default:
                        break;
                }
            }
            else
            {
                // Get "xxx" or 8xx text links, possibly spanning more than one text field
                if (teletextChar.Code < 0x10 || teletextChar.Code > 0x19)
                {
                    return -1;
                }
                // i moves left to the cell before the digit run. Reaching x-4 while still on
                // digits means four or more digits end at x, which is not a page number.
                int i = x - 1;
                while (i >= 0)
                {
                    teletextChar = m_TeletextManager.Page.Characters[i];
                    if (teletextChar.Code < 0x10 || teletextChar.Code > 0x19)
                    {
                        break;
                    }
                    i--;
                    if (x - i >= 4)
                    {
                        return -1;
                    }
                }
                // j moves right to the cell after the run, possibly into the next row. j-i is the
                // run length plus one, so more than 4 means over three digits and less than 4
                // means under three.
                int j = x + 1;
                while (j < m_TeletextManager.Page.Characters.Count)
                {
                    teletextChar = m_TeletextManager.Page.Characters[j];
                    if (teletextChar.Code < 0x10 || teletextChar.Code > 0x19)
                    {
                        break;
                    }
                    j++;
                    if (j - i > 4)
                    {
                        return -1;
                    }
                }
                if (j - i < 4)
                {
                    return -1;
                }

                // For digits at cells 10..12 and a click on 11, i stops at 9 and j at 13; codes
                // 0x13, 0x10, 0x12 there give 300+0+2 = 302.
                int pageNumber = 100 * (m_TeletextManager.Page.Characters[i + 1].Code - 0x10) +
                    10 * (m_TeletextManager.Page.Characters[i + 2].Code - 0x10) +
                    (m_TeletextManager.Page.Characters[i + 3].Code - 0x10);

                // Runs such as 050 or 950 are outside the page range and are not links.
                if (pageNumber < 100 || pageNumber > 899)
                {
                    return -1;
                }
                return pageNumber;
            }
            return -1;
        }

        void MousePos2ColRow(Point pos, out int col, out int row)
        {
            // Scales the position inside the image's rendered size to the 40 by 26 grid; X=300 on
            // a 600-wide image gives column 20.
            col = (int)(pos.X * 40.0 / m_Image.ActualWidth);
            row = (int)(pos.Y * 26.0 / m_Image.ActualHeight);
            // A point on the right or bottom edge gives 40 or 26, which is pulled back to the last
            // column or row so the index stays in range.
            if (col == 40)
            {
                col--;
            }
            if (row == 26)
            {
                row--;
            }
        }

        string GetHyperlink(int col, int row)
        {
            if (m_TeletextManager == null || m_TeletextManager.Page == null)
            {
                return null;
            }
            int x = row * 40 + col;
            var teletextChar = m_TeletextManager.Page.Characters[x];
            if (teletextChar.Code == 0)
            {
                return null;
            }

            int i;
            for (i = x - 1; i >= 0; i--)
            {
                teletextChar = m_TeletextManager.Page.Characters[i];
                if (teletextChar.Code == 0)
                {
                    break;
                }
            }
            int j;
            for (j = x + 1; j < (row + 1) * 40; j++)
            {
                teletextChar = m_TeletextManager.Page.Characters[j];
                if (teletextChar.Code == 0)
                {
                    break;
                }
            }
            var builder = new StringBuilder();
            // Only cells strictly between the two stopping points form the text, so the code-0
            // cells themselves are left out.
            for (var i1 = i + 1; i1 < j; i1++)
            {
                builder.Append(m_TeletextManager.Page.Characters[i1].WideChar);
            }

            string text = builder.ToString();
            var regex =
                new Regex(@"(http:\/\/([\w.]+\/?)\S*)",
                    RegexOptions.IgnoreCase | RegexOptions.Compiled);
            Match match = regex.Match(text);
            if (match.Success)
            {
                return match.Value; // http://
            }
            regex =
                new Regex(@"(www.([\w.]+\/?)\S*)",
                    RegexOptions.IgnoreCase | RegexOptions.Compiled);
            match = regex.Match(text);
            if (match.Success)
            {
                return "http://" + match.Value; // Add http:// (needed for opening a web browser)
            }
            regex =
                new Regex(@"([a-zA-Z_0-9.-]+\(a\)[a-zA-Z_0-9.-]+\.\w+)",
                    RegexOptions.IgnoreCase | RegexOptions.Compiled);
            match = regex.Match(text);
            if (match.Success)
            {
                return "mailto:" + match.Value.Replace("(a)", "@"); // mailto:
            }
            regex =
                new Regex(@"([a-zA-Z_0-9.-]+\(at\)[a-zA-Z_0-9.-]+\.\w+)",
                    RegexOptions.IgnoreCase | RegexOptions.Compiled);
            match = regex.Match(text);
            if (match.Success)
            {
                return "mailto:" + match.Value.Replace("(at)", "@"); // mailto:
            }
            return null;
        }

        /// <summary>
        /// Manager events may come from another thread; CheckAccess reposts them to the dispatcher
        /// with the same sender and arguments before anything touches controls.
        /// </summary>
        void OnTeletextPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (m_TeletextManager == null)
            {
                return;
            }
            if (!CheckAccess())
            {
                Dispatcher.BeginInvoke(
                    DispatcherPriority.Normal, new PropertyChangedEventHandler(OnTeletextPropertyChanged), sender, e);
                return;
            }

            if (e.PropertyName == "PageNumber")
            {
                // No more "selected" item, if the user changed page reselection
                var item = m_TreeView.SelectedItem as TeletextMenuItem;
                // When the page moves away from the one the selected menu item points to, the tree
                // selection is cleared.
                if (item != null && item.Page != m_TeletextManager.PageNumberBCD)
                {
                    var treeViewItem = m_TreeView.ItemContainerGenerator.ContainerFromItem(
                        m_TreeView.SelectedItem) as TreeViewItem;
                    if (treeViewItem != null)
                    {
                        treeViewItem.IsSelected = false;
                    }
                }
            }
            else if (e.PropertyName == "PageBitmap")
            {
                // New teletext page received
                // Convert bitmap to frozen bitmap source (for better graphics performance)
                System.Drawing.Bitmap bitmap = m_TeletextManager.PageBitmap;

                // LockBits exposes the pixel buffer; BitmapSource.Create reads Stride*Height bytes
                // from Scan0 while the lock is held, so UnlockBits must come after it. The pixels
                // are read as Bgra32, whatever the bitmap's own format.
                var rect = new System.Drawing.Rectangle(0, 0, bitmap.Width, bitmap.Height);
                System.Drawing.Imaging.BitmapData data =
                    bitmap.LockBits(rect, ImageLockMode.ReadOnly, bitmap.PixelFormat);

                var bsource = BitmapSource.Create(
                    bitmap.Width, bitmap.Height,
                    bitmap.HorizontalResolution, bitmap.VerticalResolution,
                    PixelFormats.Bgra32, null,
                    data.Scan0, data.Stride * bitmap.Height, data.Stride);

                bitmap.UnlockBits(data);

                m_Image.Source = bsource;
                InvalidateVisual();

                // The table of contents keeps being requested with each new page until the tree
                // has an ItemsSource.
                if (m_TreeView.ItemsSource == null)
                {
                    m_TeletextManager.FireTableOfContent();
                }

                // Draw subpage buttons (overwrite old subpage buttons, even if the subpage count
                // didn't change, because the same buttons could appear everywhere)
                m_PanelSubPage.Visibility = m_TeletextManager.SubPageCount > 1 ?
                    Visibility.Visible : Visibility.Hidden;
                m_PanelSubPageButtons.Items.Clear();
                if (m_TeletextManager.SubPageCount > 1)
                {
                    // Builds one button per subpage, numbered from 1, with the index in Tag for
                    // OnButtonSubPage_Click.
                    for (int i = 1; i < m_TeletextManager.SubPageCount + 1; i++)
                    {
                        var subPageButton = new Button();
                        subPageButton.Click += OnButtonSubPage_Click;
                        subPageButton.Content = i.ToString();
                        subPageButton.Margin = new Thickness( 2, 0, 2, 0);
                        subPageButton.Tag = i;
                        subPageButton.Width = 25;
                        subPageButton.Height = 20;
                        m_PanelSubPageButtons.Items.Add(subPageButton);
                    }
                }
            }
        }

        /// <summary>
        /// Reposts off-thread calls to the dispatcher; a change of CurrentSource retargets the
        /// manager at the new channel and goes back to page 100.
        /// </summary>
        void OnPlayerPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (!CheckAccess())
            {
                Dispatcher.BeginInvoke(
                    DispatcherPriority.Normal, new PropertyChangedEventHandler(OnPlayerPropertyChanged), sender, e);
                return;
            }

            if (e.PropertyName == "CurrentSource")
            {
                var player = sender as PvrMediaPlayer;
                UpdateVbiDecoder(player);
            }
        }

        /// <summary>
        /// Reposts off-thread calls to the dispatcher. Partial input is shown as it is typed
        /// through IntermediatePageNumber. A complete input inside 100..899 switches page; anything
        /// else, such as 42 or 950, only clears the partial display.
        /// </summary>
        void OnInputCommandPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (!CheckAccess())
            {
                Dispatcher.BeginInvoke(
                    DispatcherPriority.Normal, new PropertyChangedEventHandler(OnInputCommandPropertyChanged), sender, e);
                return;
            }

            switch (e.PropertyName)
            {
                case "InputCommand":   
                {
                    int pageNumber;
                    if (int.TryParse(m_InputCommandHandler.InputCommand, out pageNumber) &&
                        pageNumber >= 100 && pageNumber <= 899)
                    {
                        m_TeletextManager.PageNumber = pageNumber;
                    }
                    else
                    {
                        m_TeletextManager.IntermediatePageNumber = null;
                    }
                    break;
                }            
                case "IntermediateInputCommand":
                {
                    m_TeletextManager.IntermediatePageNumber = m_InputCommandHandler.IntermediateInputCommand;
                    break;
                }
            }    
        }

        /// <summary>
        /// Changed only through the TvWindow property so that event hooks stay paired with the
        /// window they were added to.
        /// </summary>
        TvWindow m_TvWindow;
        /// <summary>
        /// Created in the constructor, disposed and set to null in OnClosed.
        /// </summary>
        TeletextManager m_TeletextManager;
        /// <summary>
        /// Created in the constructor, pointed at this window in OnLoaded and released in OnClosed.
        /// </summary>
        InputCommandHandler m_InputCommandHandler;
    }  

    #region Converter

    /// <summary>
    /// Turns a ClosedCaptionColor value into its enum name, except TransparentCol, which becomes
    /// "Transparent". Conversion works one way only; ConvertBack throws.
    /// </summary>
    [ValueConversion(typeof(bool), typeof(Visibility))]
    public class ClosedCaptionColorValueConverter : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(
            object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if ((ClosedCaptionColor)value == ClosedCaptionColor.TransparentCol)
            {
                return "Transparent";
            }
            return Enum.GetName(value.GetType(), value);
        }

        public object ConvertBack(
            object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new Exception("The method or operation is not implemented.");
        }
        #endregion
    }

    #endregion

}
