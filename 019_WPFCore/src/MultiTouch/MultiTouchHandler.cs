/*
 * Plain data types for touch input: gesture configuration entries with want and block flags, pairs
 * of short coordinates, and FlickData, which unpacks a flick from a packed integer. FlickPoint and
 * FlickData split 32-bit values into 16-bit halves through the GetLoPart and GetHiPart extension
 * calls. FlickData reads its remaining fields from bit ranges of the low bits.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Interop;


namespace WELTETIX.WPFCore.MultiTouch
{
    public struct GestureConfig
    {
        public GestureId Id;
        public GestureConfigFlag Want;
        public GestureConfigFlag Block;

        /// <summary>
        /// Block defaults to GestureConfigFlag.None when only the wanted flags are given.
        /// </summary>
        public GestureConfig(GestureId id, GestureConfigFlag want)
            : this(id, want, GestureConfigFlag.None)
        { }

        public GestureConfig(GestureId id, GestureConfigFlag want, GestureConfigFlag block)
        {
            Id = id;
            Want = want;
            Block = block;
        }
    }

    /// <summary>
    /// Adds nothing to List&lt;GestureConfig&gt;; it gives a list of configuration entries its own
    /// type.
    /// </summary>
    public class GestureConfigCollection : List<GestureConfig>
    {
        public GestureConfigCollection()
        {

        }
    }

    public struct GesturePoint
    {
        public short X;
        public short Y;

        public override string ToString()
        {
            return string.Format("({0};{1})", X, Y);
        }
    }

    public struct FlickPoint
    {
        public short X;
        public short Y;

        public FlickPoint(short x, short y)
        {
            X = x;
            Y = y;
        }

        /// <summary>
        /// X comes from GetLoPart and Y from GetHiPart; FromInt32 does the same on an existing
        /// point.
        /// </summary>
        public FlickPoint(int value)
        {
            X = value.GetLoPart();
            Y = value.GetHiPart();
        }

        public void FromInt32(int value)
        {
            X = value.GetLoPart();
            Y = value.GetHiPart();
        }

        public override string ToString()
        {
            return string.Format("({0};{1})", X, Y);
        }
    }

    public sealed class FlickData
    {
        private FlickActionCommandCode m_CommandCode;
        private FlickDirection m_Direction;
        private Boolean m_bHasControlModifier;
        private Boolean m_bHasMenuModifier;
        private Boolean m_bHasAltGRModifier;
        private Boolean m_bHasWinModifier;
        private Boolean m_bHasShiftModifier;
        private Boolean m_bOnInkingSurface;
        private Int16 m_ActionArgument;
                        
        public FlickData()
        {
        }
        
        /// <summary>
        /// A zero wParam leaves every field at its default.
        /// </summary>
        public FlickData(IntPtr wParam)         
        {
            FromWParam(wParam);
        }

        public FlickDirection Direction
        {
            get
            {
                return m_Direction;
            }
        }

        public FlickActionCommandCode ActionCommandCode
        {
            get
            {
                return m_CommandCode;
            }
        }

        public void FromWParam(IntPtr wParam)
        {
            if (wParam == IntPtr.Zero)
            {
                return;
            }
            
            // In a 64-bit process, the explicit IntPtr-to-int cast throws OverflowException when
            // the value does not fit in 32 bits.
            int input = (int)wParam;

            // The action argument comes from GetHiPart of the value.
            m_ActionArgument = input.GetHiPart();
            
            // Bits 0-4 hold the command code. Example: input 0x45 gives 5.
            int mask = Convert.ToInt32("0000000000011111", 2);
            int flickValue = mask & input;
            m_CommandCode = (FlickActionCommandCode)flickValue;

            // Bits 5-7 hold the direction, shifted down into the range 0-7. For input 0x45 that is
            // 2.
            mask = Convert.ToInt32("0000000011100000", 2);
            flickValue = mask & input;
            m_Direction = (FlickDirection)(flickValue >> 5);
            
            // Bits 8-15 are moved down to bit 0, and each further shift exposes the next flag bit.
            mask = Convert.ToInt32("1111111100000000", 2);
            flickValue = mask & input;
            flickValue >>= 8;
            m_bHasControlModifier = Convert.ToBoolean(1 & flickValue);
            flickValue >>= 1;
            m_bHasShiftModifier = Convert.ToBoolean(1 & flickValue);
            flickValue >>= 1;
            m_bHasWinModifier = Convert.ToBoolean(1 & flickValue);
            flickValue >>= 1;
            m_bHasAltGRModifier = Convert.ToBoolean(1 & flickValue);
            flickValue >>= 1;
            m_bHasMenuModifier = Convert.ToBoolean(1 & flickValue);
            flickValue >>= 1;
            m_bHasControlModifier = Convert.ToBoolean(1 & flickValue);
        }
    }
}
