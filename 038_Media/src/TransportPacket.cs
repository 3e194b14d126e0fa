/*
 * Reads MPEG transport stream packets in place inside a shared byte array. A packet wrapper lazily
 * exposes its adaptation field, and the field lazily exposes its program clocks, each as a view on
 * the same buffer. Moving a view by setting StartIdx calls Reset, which clears cached values and
 * moves or drops child views. A helper turns a packet's clock into a tick count or a DateTime.
 */
using System;
using WELTETIX.Misc.Util;

namespace WELTETIX.Misc.Media
{
    /// <summary>
    /// Utility class for bit manipulation.
    /// </summary>
    class Bits
    {
        /// <summary>
        /// True only when every bit of the mask is set.
        /// </summary>
        public static bool IsSet(byte b, byte testBit)
        {
            return (b & testBit) == testBit;
        }
    }
    #region ByteBufferHelper

    /// <summary>
    /// Allows management of a fixed byte array
    /// </summary>
    abstract class ByteBufferHelper
    {
        #region Public Constructors

        /// <summary>
        /// Assigning StartIdx calls Reset while the base constructor runs, so derived Reset code
        /// runs before the derived constructor body.
        /// </summary>
        public ByteBufferHelper(byte[] buffer, int startIdx)
        {
            this.m_Data = buffer;
            StartIdx = startIdx;
        }

        #endregion

        #region Public properties

        public byte[] Data
        {
            get
            {
                return m_Data;
            }
        }

        public int StartIdx
        {
            get
            {
                return m_StartIdx;
            }
            set
            {
                m_StartIdx = value;
                // Every move, including the first, drops cached decodings, so the same object can
                // be reused for the next packet in the buffer.
                Reset();
            }
        }

        #endregion

        #region Overridables

        protected abstract void Reset();

        #endregion

        #region Private Fields

        private byte[] m_Data;
        private int m_StartIdx;

        #endregion
    }

    #endregion

    #region TSProgramClock

    /// <summary>
    /// Decodes the TS program clock
    /// </summary>
    class TSProgramClock : ByteBufferHelper
    {
        #region Public Fields

        /// <summary>
        /// The clock takes six bytes, which is where an OPCR starts after a PCR.
        /// </summary>
        public const int Size = 6;

        #endregion

        #region Public Methods

        public TSProgramClock(byte[] buffer, int startIdx)
            : base(buffer, startIdx)
        {
        }

        #endregion

        #region ByteBufferHelper Members

        /// <summary>
        /// Int64.MinValue marks "not decoded yet", because a decoded clock is never negative.
        /// </summary>
        protected override void Reset()
        {
            m_Clock = Int64.MinValue;
        }
        
        #endregion

        #region Public Properties

        /// <summary>
        /// Decoded on first read from six bytes. Four bytes plus the top bit of the fifth give a
        /// 33-bit base. The low bit of the fifth, as the 0x100 bit, plus the sixth byte give a
        /// 9-bit extension. The result is base * 300 + extension.
        /// </summary>
        public Int64 Value
        {
            get
            {
                // On demand calculation
                if (m_Clock == Int64.MinValue)
                {
                    UInt64 pcrBase = (UInt64)Data[StartIdx];
                    pcrBase <<= 8;
                    pcrBase += Data[StartIdx + 1];
                    pcrBase <<= 8;
                    pcrBase += Data[StartIdx + 2];
                    pcrBase <<= 8;
                    pcrBase += Data[StartIdx + 3];
                    // Makes room for bit 0x80 of the fifth byte as the lowest base bit.
                    pcrBase <<= 1;
                    if (Bits.IsSet(Data[StartIdx + 4], 0x80))
                    {
                        pcrBase++;
                    }
                    UInt64 pcrExt = Data[StartIdx + 5];
                    if (Bits.IsSet(Data[StartIdx + 4], 0x01))
                    {
                        pcrExt += 0x0100;
                    }
                    // Example: base 90000 with extension 0 gives 27,000,000.
                    m_Clock = (Int64)(pcrBase * 300UL + pcrExt);
                }
                
                return m_Clock;
            }
        }

        public Int64 ValueMS
        {
            get
            {
                // Adding half of 27000 rounds to the nearest millisecond: 27,000,000 gives 1000,
                // and 27,013,499 still gives 1000.
                Int64 clk = Value + 13500;
                return clk / 27000;
            }
        }

        #endregion

        #region Private Fields

        // 33 bit base - 9 bit extension...
        long m_Clock;

        #endregion
    }
    #endregion

    #region TSAdaptationField

    /// <summary>
    /// Decodes the TS adaptation field
    /// </summary>
    class TSAdaptationField : ByteBufferHelper
    {
        #region Public Methods

        public TSAdaptationField(byte[] buffer, int startIdx)
            : base(buffer, startIdx)
        {
        }

        #endregion

        #region ByteBufferHelper Members

        /// <summary>
        /// After a move, clocks already created are repositioned only if the new field still has
        /// them; otherwise they are dropped so their getters can rebuild them.
        /// </summary>
        protected override void Reset()
        {
            if (m_PCR != null)
            {
                if (IsValid && HasPCR)
                {
                    // The PCR follows the length byte and the flags byte.
                    m_PCR.StartIdx = StartIdx + 2;
                }
                else
                {
                    m_PCR = null;
                }
            }
            if (m_OPCR != null)
            {
                if (IsValid && HasOPCR)
                {
                    // The OPCR sits after the PCR when both are present.
                    int idx = StartIdx + 2;
                    if (HasPCR)
                    {
                        idx += TSProgramClock.Size;
                    }
                    m_OPCR.StartIdx = idx;
                }
                else
                {
                    m_OPCR = null;
                }
            }
        }
       
        #endregion

        #region Public Properties

        public bool IsValid
        {
            get
            {
                // A zero length byte means there are no flags, so flag-based members are not
                // meaningful.
                return Length > 0;
            }
        }

        public int Length
        {
            get
            {
                return Data[StartIdx];
            }
        }

        public bool IsDiscontinuity
        {
            get
            {
                return Bits.IsSet(Data[StartIdx + 1], 0x80);
            }
        }

        public bool IsRandomAccess
        {
            get
            {
                return Bits.IsSet(Data[StartIdx + 1], 0x40);
            }
        }

        public TSProgramClock PCR
        {
            get
            {
                // Built only for a valid field with the PCR flag (0x10 of the flags byte);
                // otherwise null.
                if ((m_PCR == null) && IsValid && HasPCR)
                {
                    m_PCR = new TSProgramClock(Data, StartIdx + 2);
                }

                return m_PCR;
            }
        }

        public TSProgramClock OPCR
        {
            get
            {
                if ((m_OPCR == null) && IsValid && HasOPCR)
                {
                    // With the PCR flag set the OPCR starts six bytes later, for example at
                    // StartIdx + 8.
                    int idx = StartIdx + 2;
                    if (HasPCR)
                    {
                        idx += TSProgramClock.Size;
                    }
                    m_OPCR = new TSProgramClock(Data, idx);
                }

                return m_OPCR;
            }
        }

        #endregion

        #region Private Properties

        bool HasPCR
        {
            get
            {
                return Bits.IsSet(Data[StartIdx + 1], 0x10);
            }
        }

        bool HasOPCR
        {
            get
            {
                return Bits.IsSet(Data[StartIdx + 1], 0x08);
            }
        }

        #endregion

        #region Private Fields

        private TSProgramClock m_PCR;
        private TSProgramClock m_OPCR;

        #endregion
    }

    #endregion

    #region TransportPacket

    /// <summary>
    /// Grants access to a transport stream packet..
    /// </summary>
    class TransportPacket : ByteBufferHelper
    {
        #region Public Constants

        // 4 byte header + 184 bytes data...
        public static int PacketLength = 188;
        public static byte SyncByte = 0x47;

        #endregion

        #region Public Methods

        public TransportPacket(byte[] buffer, int startIdx)
            : base(buffer, startIdx)
        {
        }

        #endregion

        #region ByteBufferHelper Members

        protected override void Reset()
        {
            // -1 marks the PID as not decoded. This runs from the base constructor, so a new
            // packet never reports a cached 0.
            m_PID = -1;
            if (m_AdaptationField != null)
            {
                if (IsValid && HasAdaptationField)
                {
                    // The adaptation field starts right after the four-byte header.
                    m_AdaptationField.StartIdx = StartIdx + 4;
                }
                else
                {
                    m_AdaptationField = null;
                }
            }
        }

        #endregion

        #region Public Properties

        public bool IsValid
        {
            get
            {
                // Only the sync byte is checked; the packet length is not.
                return Data[StartIdx + 0] == SyncByte;
            }
        }

        public bool IsTransportError
        {
            get
            {
                return Bits.IsSet(Data[StartIdx + 1], 0x80);
            }
        }

        public bool IsPayloadUnitStart
        {
            get
            {
                return Bits.IsSet(Data[StartIdx + 1], 0x40);
            }
        }

        public bool IsTransportPriority
        {
            get
            {
                return Bits.IsSet(Data[StartIdx + 1], 0x20);
            }
        }

        public bool IsScrambled
        {
            get
            {
                return TransportScramblingControl != 0;
            }
        }

        public int TransportScramblingControl
        {
            get
            {
                // Masked but not shifted, so the result is 0x00, 0x40, 0x80 or 0xC0; any nonzero
                // value counts as scrambled.
                return Data[StartIdx + 3] & 0xC0;
            }
        }

        public int AdaptationFieldControl
        {
            get
            {
                // Also unshifted: 0x10, 0x20 or 0x30 for valid packets.
                return Data[StartIdx + 3] & 0x30;
            }
        }

        public bool HasAdaptationField
        {
            get
            {
                return Bits.IsSet(Data[StartIdx + 3], 0x20);
            }
        }

        public bool HasAdaptationData
        {
            get
            {
                return Bits.IsSet(Data[StartIdx + 3], 0x10);
            }
        }

        public int ContinuityCounter
        {
            get
            {
                return Data[StartIdx + 3] & 0x0F;
            }
        }

        public int PID
        {
            get
            {
                // The PID is 13 bits, the low five bits of byte 1 followed by byte 2. Bytes 0x41
                // and 0x00 give 0x01 << 8 + 0 = 256. An invalid sync byte throws instead of
                // caching.
                if (m_PID < 0)
                {
                    // Paranoia !
                    if (!IsValid)
                    {
                        throw new Exception("No transport stream header!");
                    }
                    // Calculate PID
                    m_PID = Data[StartIdx + 1] & 0x1F;
                    m_PID <<= 8;
                    m_PID += Data[StartIdx + 2];
                }

                return m_PID;
            }
        }

        public TSAdaptationField AdaptationField
        {
            get
            {
                // Created from the adaptation flag alone, without checking the sync byte.
                if ((m_AdaptationField == null) && HasAdaptationField)
                {
                    m_AdaptationField = new TSAdaptationField(Data, StartIdx + 4);
                }

                return m_AdaptationField;
            }
        }

        #endregion

        #region Private Fields

        private int m_PID;
        private TSAdaptationField m_AdaptationField;

        #endregion
    }

    #endregion

    #region TransportPacketHelper

    // Some more utility functions which operate on transport stream instances.
    class TransportPacketHelper
    {
        /// <summary>
        /// Returns false and leaves pcr unchanged when there is no adaptation field or no PCR.
        /// </summary>
        public static bool GetPCR(TransportPacket tp, ref  Int64 pcr)
        {
            if (tp.AdaptationField == null)
            {
                return false;
            }
            if (tp.AdaptationField.PCR == null)
            {
                return false;
            }
            pcr = tp.AdaptationField.PCR.Value;

            return true;
        }

        public static bool GetPCR(TransportPacket tp, ref DateTime pcr)
        {
            Int64 ms = 0;
            if (!GetPCR(tp, ref ms))
            {
                return false;
            }
            // Same rounding as ValueMS. The milliseconds are added to DateTime.MinValue, so the
            // result is a clock offset, not a calendar time.
            ms += 13500;
            ms /= 27000;
            pcr = DateTime.MinValue.AddMilliseconds(ms);

            return true;
        }
    }

    #endregion
}
