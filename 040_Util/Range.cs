/*
 * Stores inclusive bounds of any comparable type. A flag that only the constructor sets tells a
 * built range apart from the default value, which is empty.
 */
using System;

namespace WELTETIX.Misc.Util
{
    /// <summary>A closed range [Start, End]; the default value is empty.</summary>
    [Serializable]
    public struct Range<T> where T : IComparable<T>
    {
        private readonly T m_Start, m_End;
        private readonly bool m_IsSet;

        public Range(T start, T end)
        {
            // Equal bounds pass, so new Range<int>(3, 3) is set and prints as [3 - 3].
            if (start.CompareTo(end) > 0) throw new ArgumentException("start is after end");
            m_Start = start; m_End = end; m_IsSet = true;
        }

        public static Range<T> Empty { get { return new Range<T>(); } }
        public bool IsEmpty { get { return !m_IsSet; } }
        public T Start { get { return m_Start; } }
        public T End { get { return m_End; } }
        public override string ToString() { return IsEmpty ? "[]" : "[" + m_Start + " - " + m_End + "]"; }
    }
}
