/*
 * Owns one VBI decoder for the current channel. The decoder is fetched from the PVR manager and
 * acquired on first read. It is stopped, released and disposed when the source is about to change,
 * when the player is disposed, or when the manager reports it lost. Access to the field is locked
 * so only one caller takes and tears down a given decoder.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows;
using WELTETIX.QUASL;
using WELTETIX.Misc.IO;
using WELTETIX.Misc.Util;
using WELTETIX.Misc.Media;
using WELTETIX.TV.Channels;
using WELTETIX.TV.Helper;
using WELTETIX.TV.Assistant;
using WELTETIX.TV.PvrManager;
using WELTETIX.WPFCoreMedia;
using WELTETIX.WPFCore;
using WELTETIX.Misc.ActiveX;
using WELTETIX.TV.DistanTv;
using WELTETIX.TV.Configuration;

using WELTETIX.Misc.Windows;

namespace TvApp
{
    public class PvrPlayerVbi : PvrPlayerVideoView
    {
        public PvrPlayerVbi(IConfiguration configuration) : base(configuration)
        {
        }

        #region IDispose-Member

        public override void Dispose()
        {
            DisposeVbiDecoder();
            base.Dispose();
        }

        /// <summary>
        /// The field is swapped to null under the lock, so when callers race only one gets the
        /// decoder to tear down. It waits for Stop to finish, then releases the decoder if still
        /// acquired. Errors there are logged, and Dispose is still called.
        /// </summary>
        protected void DisposeVbiDecoder()
        {
            IVbiDecoder vbiDecoder = null;
            lock(this)
            {
                vbiDecoder = m_VbiDecoder;
                m_VbiDecoder = null;
            }
            if(vbiDecoder != null)
            {
                if(vbiDecoder.IsAcquired)
                {
                    try
                    {
                        // better wait until stopped
                        IAsyncResult ar = vbiDecoder.Stop(null);
                        ar.AsyncWaitHandle.WaitOne();
                        if(vbiDecoder.IsAcquired)
                        {
                            vbiDecoder.Release();
                        }
                    }
                    catch(Exception ex)
                    {
                        PTrace.DERR("NOTE: better find the reason for this failure!");
                        PTrace.DERR(ex);
                    }
                }
                vbiDecoder.Dispose();
                vbiDecoder = null;
            }
        }

        protected override void OnPropertyWillChange(string propertyName)
        {
            // The decoder belongs to the old channel, so it is dropped before the source changes.
            // The next read of VbiDecoder gets one for the new channel.
            if(propertyName == "Source")
            {
                DisposeVbiDecoder();
            }
            base.OnPropertyWillChange(propertyName);
        }

        #endregion

        #region PropertyPvrPlayer-Member

        public IVbiDecoder VbiDecoder
        {
            get
            {
                if(m_VbiDecoder == null)
                {
                    // Asks for at most one decoder for the player's current channel, created only
                    // if one is available. With none, the property returns null and later reads
                    // ask again.
                    IList<IVbiDecoder> decoders = base.Configuration.PvrManager.GetVbiDecoders(Player.CurrentChannel, 1, GetObjFlags.CreateObject | GetObjFlags.IfAvailable);
                    if(decoders.Count > 0)
                    {
                        lock(this)
                        {
                            m_VbiDecoder = decoders[0];
                            m_VbiDecoder.Acquire();
                        }
                    }
                }
                return m_VbiDecoder;
            }
        }

        protected override void OnAcquisitionStateChanged(IPvrMgrObj obj, AcquisitionReason reason)
        {
            // Events for this player's decoder are handled here and not passed to the base. Losing
            // acquisition tears the decoder down on a background delegate, as the existing note
            // explains.
            if(Object.ReferenceEquals(m_VbiDecoder, obj))
            {
                // better prepare for asynchronous releasing and don't block reentrant invoke.
                if(!obj.IsAcquired) new EventHandlerT(DisposeVbiDecoder).BeginInvoke(null, null);
            }
            else
            {
                base.OnAcquisitionStateChanged(obj, reason);
            }
        }

        #endregion

        private IVbiDecoder m_VbiDecoder;
    }
}
