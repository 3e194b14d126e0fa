using System;
using System.Windows;
using System.Windows.Media;

namespace WELTETIX.WPFCoreMedia
{
    /// <summary>Called (on the provider's worker thread) when an image asked for asynchronously is ready.</summary>
    public delegate void GetImageSourceEventHandler<TKey>(object sender, ImageSourceProviderEventArgs<TKey> e);

    /// <summary>
    /// Handed to the callback with the key and callback of the request, so one handler can match
    /// results to requests.
    /// </summary>
    public class ImageSourceProviderEventArgs<TKey> : EventArgs
    {
        public ImageSourceProviderEventArgs(TKey key, GetImageSourceEventHandler<TKey> callback, ImageSource imageSource)
        {
            Key = key;
            Callback = callback;
            ImageSource = imageSource;
        }
        public TKey Key { get; private set; }
        public GetImageSourceEventHandler<TKey> Callback { get; private set; }
        /// <summary>The image, or null when none could be made.</summary>
        public ImageSource ImageSource { get; private set; }
    }

    /// <summary>Makes images for keys; with a callback the image comes later on a worker thread and GetImageSource returns null.</summary>
    public interface IImageSourceProvider<TKey>
    {
        Size ImageSize { get; set; }
        /// <summary>
        /// Returns null whenever a callback is given; the image then arrives through the callback.
        /// </summary>
        ImageSource GetImageSource(TKey key, GetImageSourceEventHandler<TKey> callback);
        void CancelGetImageSource(TKey key);
        void CancelAll();
    }
}
