/*
 * Serves an image per key, either at once or through one background worker thread. Without a
 * callback, GetImageSource returns the cached image or a newly created one. With a callback, it
 * queues the key, starts the worker if none is running, and returns null. The worker takes entries
 * in queue order and resolves each through GetCachedImage and then CreateImage. It reports the
 * result through the entry's callback and, once the queue is empty, calls WorkerBecameIdle and
 * clears its thread field. m_Entries is the lock that guards both the queue and the thread field.
 * Subclasses supply the caching and creation.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using WELTETIX.WPFCore;
using System.Threading;
using System.Windows.Media;
using System.Windows;

namespace WELTETIX.WPFCoreMedia
{
    public class ImageSourceProvider<TKey> : IDisposable
    {
        /// <summary>
        /// Keyed by the request key, so Contains and Remove work by key while index 0 still gives
        /// the oldest entry.
        /// </summary>
        private class KeyedEntryCollection<TEntryKey> : KeyedCollection<TEntryKey, KeyedEntry<TEntryKey>>
        {
            protected override TEntryKey GetKeyForItem(KeyedEntry<TEntryKey> item)
            {
                return item.Key;
            }
        }
        private class KeyedEntry<TEntryKey>
        {
            public KeyedEntry(TEntryKey key, GetImageSourceEventHandler<TEntryKey> callback)
            {
                Key = key;
                Callback = callback;
            }

            public TEntryKey Key { get; set; }
            public GetImageSourceEventHandler<TEntryKey> Callback { get; set; }
        }
	    
        private KeyedEntryCollection<TKey> m_Entries = new KeyedEntryCollection<TKey>();
	    private Thread m_WorkerThread = null;

        /// <summary>
        /// The default is width 0 and height 256. The subclasses skip a dimension of 0, so by
        /// default only the height limits decoding.
        /// </summary>
        private Size m_ImageSize = new Size(0, 256);

        ~ImageSourceProvider()
        {
            Dispose(false);
            GC.SuppressFinalize(this);
        }

        public void Dispose()
        {
            Dispose(true);
        }

	    public Size ImageSize
        {
            get
            {
    		    return m_ImageSize;
            }
            set
            {
    		    m_ImageSize = value;
    	    }
        }
    	
	    public virtual ImageSource GetImageSource(TKey key, GetImageSourceEventHandler<TKey> callback)
	    {
		    if(callback == null)
		    {
			    ImageSource imageSource = GetCachedImage(key, false);
			    if(imageSource == null)
				    imageSource = CreateImage(key, false);
			    return imageSource;
		    }
		    lock(m_Entries)
		    {
			    // A key that is already queued keeps its first callback, and the new callback is
			    // dropped.
			    if(!m_Entries.Contains(key))
			    {
				    m_Entries.Add(new KeyedEntry<TKey>(key, callback));
				    if(m_WorkerThread == null)
				    {
					    // The thread starts inside the lock, so the worker's first lock waits
					    // until this request has been queued.
					    m_WorkerThread = new Thread(new ThreadStart(CreateImageWorker));
					    m_WorkerThread.Start();
				    }
			    }
		    }
		    return null;
	    }
    	
	    public void CancelAll()
	    {
	        lock (m_Entries)
            {
                m_Entries.Clear();
            }
        }

	    public void CancelGetImageSource(TKey key)
	    {
            lock (m_Entries)
            {
                m_Entries.Remove(key);
            }
        }

	    // you should override this one
	    protected virtual ImageSource GetCachedImage(TKey key, bool isAsync)
	    {
		    return null;
	    }

        // you can call this on a worker thread, maybe you don't need to or can't use this
	    protected virtual ImageSource CreateImage(TKey key, bool isAsync)
	    {
		    return null;
	    }

        // you might have to release your com pointers or other stuff
	    protected virtual void WorkerBecameIdle()
	    {}
    	
	    protected virtual void Dispose(Boolean isDisposing)
	    {
		    CancelAll();
		    Thread worker;
		    // Cancelling first lets the worker find an empty queue and exit. The loop then polls
		    // every 100 ms until the worker has ended. It skips the wait when Dispose runs on the
		    // worker itself, which would otherwise wait for itself.
		    while((worker = m_WorkerThread) != null && worker != Thread.CurrentThread && worker.IsAlive)
			    Thread.Sleep(100);
	    }

        // maybe you want to call this on an (private) worker thread
	    protected virtual void CreateImageWorker()
	    {
		    while(true)
		    {
			    KeyedEntry<TKey> entry = null;
			    lock(m_Entries)
			    {
				    // The idle check and the clearing of m_WorkerThread happen under the same lock
				    // as the null check in GetImageSource, so a request arriving later starts a
				    // new worker.
				    if(m_Entries.Count == 0)
				    {
					    WorkerBecameIdle();
					    m_WorkerThread = null;
					    return;
				    }
				    entry = m_Entries[0];
				    m_Entries.RemoveAt(0);
			    }
			    ImageSource bmp = GetCachedImage(entry.Key, true);
			    if(bmp == null)
				    bmp = CreateImage(entry.Key, true);
			    // Runs outside the lock and on the worker thread, so handlers must marshal to the
			    // UI thread themselves. bmp may be null.
			    entry.Callback(this, new ImageSourceProviderEventArgs<TKey>(entry.Key, entry.Callback, bmp));
            }
        }
    }
}
