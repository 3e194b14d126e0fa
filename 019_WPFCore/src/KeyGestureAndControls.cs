/*
 * Input and display helpers for WPF: a key gesture that also accepts bare character keys, value
 * converters for enum checks and UTC times, small control subclasses, and an image control that
 * loads pictures from a zip archive. Image's inherited provider and its own id both run
 * OnImageSourceChanged, which asks the provider for the picture by id. The provider opens the
 * archive for each id it has not cached yet, lets a handler see the entry's bytes, and keeps each
 * decoded, frozen image under its entry name.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace WELTETIX.WPFCore
{
    /// <summary>A key gesture that, unlike WPF's, also takes a bare letter or digit key; such a key does not fire while a text box has the focus.</summary>
    public class KeyGesture : InputGesture
    {
        public KeyGesture(Key key) : this(key, ModifierKeys.None) { }

        public KeyGesture(Key key, ModifierKeys modifiers)
        {
            Key = key;
            Modifiers = modifiers;
        }

        public Key Key { get; private set; }
        public ModifierKeys Modifiers { get; private set; }

        public override bool Matches(object targetElement, InputEventArgs inputEventArgs)
        {
            var e = inputEventArgs as KeyEventArgs;
            // A held-down bare character key never fires again; repeats of keys with modifiers or
            // of other keys still match.
            if (e == null || e.IsRepeat && Modifiers == ModifierKeys.None && IsCharacterKey(Key)) return false;
            // While Alt is held WPF reports Key.System and puts the real key in SystemKey, so Alt
            // gestures need this step.
            Key key = e.Key == Key.System ? e.SystemKey : e.Key;
            // Modifiers must match exactly and are read from the keyboard state: Ctrl+S does not
            // match while Ctrl+Shift+S is pressed.
            if (key != Key || Keyboard.Modifiers != Modifiers) return false;
            // A bare character key typed into a text box is refused so it types text; gestures
            // with modifiers and other keys such as F5 match everywhere.
            return Modifiers != ModifierKeys.None || !IsCharacterKey(Key) || !(e.OriginalSource is TextBoxBase);
        }

        private static bool IsCharacterKey(Key key)
        {
            // Space counts as a character key, so a bare Space gesture is also ignored in text
            // boxes.
            return (key >= Key.A && key <= Key.Z) || (key >= Key.D0 && key <= Key.D9) || key == Key.Space;
        }
    }

    /// <summary>true when the bound value equals the parameter as integers (enum members, e.g. to check a menu item).</summary>
    public class IntEqualValueConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Both sides are compared as integers, so an enum member with value 2 matches the
            // parameter "2"; a null value or parameter gives false.
            return value != null && parameter != null && System.Convert.ToInt32(value) == System.Convert.ToInt32(parameter);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Only a checked state (true) writes the parameter back; unchecking leaves the source
            // unchanged.
            return true.Equals(value) ? parameter : Binding.DoNothing;
        }
    }

    /// <summary>A UTC DateTime shown as local time in the format the parameter names (default "g").</summary>
    public class UtcDateTimeToStringValueConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Null and any value that is not a DateTime show as nothing.
            if (!(value is DateTime)) return null;
            // ToLocalTime treats a DateTime of Unspecified kind as UTC as well.
            return ((DateTime)value).ToLocalTime().ToString(parameter as string ?? "g", culture);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            DateTime time;
            // Parses in the binding's culture, reads text without a zone as local time and stores
            // it as UTC; text that does not parse leaves the source unchanged.
            return DateTime.TryParse(value as string, culture, DateTimeStyles.AssumeLocal, out time) ? (object)time.ToUniversalTime() : Binding.DoNothing;
        }
    }

    public class ScrollViewer : System.Windows.Controls.ScrollViewer
    {
    }

    /// <summary>Content under a title line.</summary>
    public class TitledContentControl : ContentControl
    {
        public static readonly DependencyProperty TitleProperty =
            DependencyProperty.Register("Title", typeof(string), typeof(TitledContentControl), new UIPropertyMetadata(null));

        static TitledContentControl()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(TitledContentControl), new FrameworkPropertyMetadata(typeof(TitledContentControl)));
        }

        public string Title
        {
            get { return (string)GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }
    }

    /// <summary>A text box that takes only typed text matching KeyFilter (e.g. RegularExpression.CreateKeyDigits()).</summary>
    public class TextBox : System.Windows.Controls.TextBox
    {
        public Regex KeyFilter { get; set; }

        protected override void OnPreviewTextInput(TextCompositionEventArgs e)
        {
            // Setting Handled keeps the text from being inserted; only text input events are
            // filtered here, not the whole content.
            if (KeyFilter != null && !KeyFilter.IsMatch(e.Text)) e.Handled = true;
            base.OnPreviewTextInput(e);
        }
    }

    public delegate void GetInputStreamHandler(string name, Stream stream);

    /// <summary>Images kept in a zip file (Source), found by id as the entry Format names ("{0}" = the id).</summary>
    public class ZipImageSourceProvider
    {
        /// <summary>
        /// Case-insensitive by entry name; a missing entry is never cached, so each later request
        /// for it opens the archive again.
        /// </summary>
        private readonly Dictionary<string, ImageSource> m_Cache = new Dictionary<string, ImageSource>(StringComparer.OrdinalIgnoreCase);

        public ZipImageSourceProvider()
        {
            Format = "{0}";
        }

        public string Source { get; set; }
        public string Format { get; set; }
        /// <summary>Raised with each entry read, before the image is made from it.</summary>
        public event GetInputStreamHandler GetInputStream;

        protected virtual string FormatId(string id)
        {
            return id;
        }

        /// <returns>The image, or null when the zip or the entry is missing.</returns>
        public ImageSource GetImageSource(string id)
        {
            // Empty id, empty Source or a missing file give null before the cache is looked at.
            if (String.IsNullOrEmpty(id) || String.IsNullOrEmpty(Source) || !File.Exists(Source)) return null;
            // Example: Format "logos/{0}.png" and id "abc" give the entry "logos/abc.png";
            // FormatId lets a subclass change the id first.
            string name = String.Format(Format, FormatId(id));
            ImageSource image;
            if (m_Cache.TryGetValue(name, out image)) return image;
            using (ZipArchive zip = ZipFile.OpenRead(Source))
            {
                ZipArchiveEntry entry = zip.GetEntry(name);
                if (entry == null) return null;
                var data = new MemoryStream();
                // Copying into a MemoryStream gives a seekable stream that both the handler and
                // the decoder can read from the start.
                using (Stream s = entry.Open()) s.CopyTo(data);
                if (GetInputStream != null) { data.Position = 0; GetInputStream(name, data); }
                data.Position = 0;
                var bitmap = new BitmapImage();
                bitmap.BeginInit();
                // OnLoad decodes the whole image in EndInit, so the stream is not read later;
                // Freeze makes the cached image read-only and usable from other threads.
                bitmap.CacheOption = BitmapCacheOption.OnLoad;
                bitmap.StreamSource = data;
                bitmap.EndInit();
                bitmap.Freeze();
                image = bitmap;
            }
            m_Cache[name] = image;
            return image;
        }
    }

    /// <summary>An image that shows the ImageSourceId picture of its ImageSourceProvider (inherited, so a page can set it once).</summary>
    public class Image : System.Windows.Controls.Image
    {
        /// <summary>
        /// Inherits lets one value set on a page reach every Image below it, and the change
        /// callback runs for each of them.
        /// </summary>
        public static readonly DependencyProperty ImageSourceProviderProperty =
            DependencyProperty.RegisterAttached("ImageSourceProvider", typeof(ZipImageSourceProvider), typeof(Image),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.Inherits, OnImageSourceChanged));
        public static readonly DependencyProperty ImageSourceIdProperty =
            DependencyProperty.Register("ImageSourceId", typeof(string), typeof(Image), new FrameworkPropertyMetadata(null, OnImageSourceChanged));

        public static ZipImageSourceProvider GetImageSourceProvider(DependencyObject d) { return (ZipImageSourceProvider)d.GetValue(ImageSourceProviderProperty); }
        public static void SetImageSourceProvider(DependencyObject d, ZipImageSourceProvider value) { d.SetValue(ImageSourceProviderProperty, value); }

        public string ImageSourceId
        {
            get { return (string)GetValue(ImageSourceIdProperty); }
            set { SetValue(ImageSourceIdProperty, value); }
        }

        private static void OnImageSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var image = d as Image;
            // Without an id nothing is loaded and the current Source stays; without a provider
            // Source is cleared.
            if (image == null || image.ImageSourceId == null) return;
            ZipImageSourceProvider provider = GetImageSourceProvider(image);
            image.Source = provider != null ? provider.GetImageSource(image.ImageSourceId) : null;
        }
    }
}
