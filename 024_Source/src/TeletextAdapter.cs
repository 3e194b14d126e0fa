using System;
using Interop.PcleVbiDecoderLib;
using WELTETIX.TV.PvrManager;
using WELTETIX.TV.Channels;
using IVbiDecoder = WELTETIX.TV.PvrManager.IVbiDecoder;

namespace WELTETIX.TV.Teletext {
    /// <summary>
    /// Wraps a VBI decoder and hands out teletext data from the cache it keeps for one device
    /// channel. Set VbiDecoder before Channel: the Channel setter ignores values while no decoder
    /// is set. With no decoder, every query falls back to 0, false or null instead of throwing.
    /// </summary>
    public class TeletextAdapter {

        private IVbiDecoder _vbiDecoder;
        private ITeletextCache _teleCache;
        private IDeviceChannel _deviceChannel;

        public TeletextAdapter() {
            _vbiDecoder = null;
            _teleCache = null;
        }


        /// <summary>
        /// Assigning a non-null decoder starts it at once through Run(null). Assigning null stops
        /// the adapter from reaching any cache, but this class does not stop the old decoder.
        /// </summary>
        public IVbiDecoder VbiDecoder {
            get { return _vbiDecoder; }
            set { 
                _vbiDecoder = value;
                if( _vbiDecoder != null ) _vbiDecoder.Run(null); 
            }
        }


        public IDeviceChannel Channel {
            get { return _deviceChannel; }
            set {
                // Without a decoder the new channel is dropped, not stored, so the caller must
                // assign it again after setting VbiDecoder.
                if (_vbiDecoder == null) return;
                _deviceChannel = value;
            }
        }


        /// <summary>
        /// Returns the number of pages received per second
        /// </summary>
        public int GetPagesPerSec() {
            // Each read of TeletextCache queries the decoder again, so the null check and the
            // GetStatus call use two separate lookups.
            if( TeletextCache == null ) return 0;

            ITeletextStatus status = TeletextCache.GetStatus();
            return status.PagesPerSec;
        }


        /// <summary>
        /// Returns the country and network identifier, taking the programme delivery control value
        /// when it is non-zero and otherwise the universal time code value. Zero means there is no
        /// cache or neither source holds an identifier.
        /// </summary>
        public int GetCNI() {
            if( TeletextCache == null ) return 0;

            // try programme delivery control first
            IProgrammeDeliveryControl pdc = TeletextCache.GetProgrammeDeliveryControl();
            if (pdc.CountryAndNetworkIdentifier != 0) return pdc.CountryAndNetworkIdentifier;

            // than universal time code
            IUniversalTimeCode utc = TeletextCache.GetUniversalTimeCode();
            if (utc.CountryAndNetworkIdentifier != 0) return utc.CountryAndNetworkIdentifier;

            return 0;
        }

        /// <summary>
        /// Returns teletext page content and packets 26, 27, 28 and 29
        /// </summary>
        public bool GetPage(int nPage, int nSubPage, ref byte[] Content,
          ref byte[] Pck26, ref byte[] Pck27, ref byte[] Pck28,ref byte[] Pck29) {
            if (TeletextCache == null) return false;

            ITeletextPage page = null;
            // A failure inside the cache lookup is reported as false, the same result as a page
            // that is not present.
            try {
              page = TeletextCache.GetPage(nPage, nSubPage);
            } catch(Exception) {
              return false;
            }
            // When the method returns false, the ref arrays keep whatever the caller passed in.
            if (page == null) return false;

            Content = page.Content;
            Pck26 = page.Packet26;
            Pck27 = page.Packet27;
            Pck28 = page.Packet28;
            Pck29 = page.Packet29;
            return true;
        }


        /// <summary>
        /// Unlike GetPage, exceptions from the cache's GetHeader call are not caught here and reach
        /// the caller.
        /// </summary>
        public bool GetHeader(ref byte[] Content,ref byte[] Pck29) {
            if (TeletextCache == null) return false;

            ITeletextHeader header = TeletextCache.GetHeader();
            if (header == null) return false;

            Content = header.Content;
            Pck29 = header.Packet29;
            return true;
        }


        public int GetSubPageCount(int nPage) {
            if (TeletextCache == null) return 0;
            return TeletextCache.GetSubPageCount(nPage);
        }

        public int GetLastReceivedSubPage(int nPage) {
            if (TeletextCache == null) return 0;
            return TeletextCache.GetLastReceivedSubPage(nPage);
        }

        public byte[] GetReceivedSubPages(int nPage) {
          // Returns null rather than an empty array when there is no cache, so callers must test
          // for null.
          if (TeletextCache == null)
            return null;
          return TeletextCache.GetReceivedSubPages(nPage);
        }

        /// <summary>
        /// Asks the decoder for the cache that belongs to the current _deviceChannel on every
        /// access. The result is stored in _teleCache, and the getter returns that result.
        /// </summary>
        private ITeletextCache TeletextCache {
            get {
                if (_vbiDecoder == null) return null;

                _teleCache = _vbiDecoder.GetTeletextCache(_deviceChannel) as ITeletextCache;
                return _teleCache;
            }
        }
    }

    /// <summary>
    /// Holds the 32 teletext control codes from 0x00 to 0x1F. Each member's value equals the code
    /// byte itself, so a content byte in this range can be cast straight to a member.
    /// </summary>
    internal enum TeletextCode {
      ttxAlphaBlack	        = 0x00,		///< Alphanumeric Black
      ttxAlphaRed	        = 0x01,		///< Alphanumeric Red
      ttxAlphaGreen	        = 0x02,		///< Alphanumeric Green
      ttxAlphaYellow        = 0x03,		///< Alphanumeric Yellow
      ttxAlphaBlue	        = 0x04,		///< Alphanumeric Blue
      ttxAlphaMagenta       = 0x05,		///< Alphanumeric Magenta
      ttxAlphaCyan	        = 0x06,		///< Alphanumeric Cyan
      ttxAlphaWhite	        = 0x07,		///< Alphanumeric White
      ttxFlash	            = 0x08,		///< Flash
      ttxSteady	            = 0x09,		///< Steady
      ttxEndBox	            = 0x0a,		///< End Box
      ttxStartBox	        = 0x0b,		///< Start Box
      ttxNormalSize	        = 0x0c,		///< Normal Size
      ttxDoubleHeight	    = 0x0d,		///< Double Height
      ttxDoubleWidth	    = 0x0e,		///< Double Width
      ttxDoubleSize	        = 0x0f,		///< Double Size
      ttxMosaicsBlack	    = 0x10,		///< Mosaics Black
      ttxMosaicsRed	        = 0x11,		///< Mosaics Red
      ttxMosaicsGreen	    = 0x12,		///< Mosaics Green
      ttxMosaicsYellow	    = 0x13,		///< Mosaics Yellow
      ttxMosaicsBlue	    = 0x14,		///< Mosaics Blue
      ttxMosaicsMagenta	    = 0x15,		///< Mosaics Magenta
      ttxMosaicsCyan	    = 0x16,		///< Mosaics Cyan
      ttxMosaicsWhite	    = 0x17,		///< Mosaics White
      ttxConceal	        = 0x18,		///< Conceal
      ttxContiguousGraphics = 0x19,		///< Contiguous Graphics
      ttxSeparatedGraphics	= 0x1a,		///< Separated Graphics
      ttxSwitchCharSet	    = 0x1b,		///< Switch Character Set
      ttxBlackBackground	= 0x1c,		///< Black Background
      ttxNewBackground	    = 0x1d,		///< New Background
      ttxHoldMosaics	    = 0x1e,		///< Hold Mosaics
      ttxReleaseMosaics     = 0x1f,		///< Release Mosaics
    };
}
