/*
 * An integer ratio whose parts are set only by its constructors, with parsing, reduction by the
 * greatest common divisor, and value equality on both parts. The default value, 0/0, is Empty, and
 * any zero denominator counts as empty.
 */
using System;
using System.Globalization;

namespace WELTETIX.Misc.Util
{
    /// <summary>A ratio such as an aspect ratio (16:9) or a frame rate (30000/1001); Empty is 0/0.</summary>
    [Serializable]
    public struct Fraction : IEquatable<Fraction>
    {
        public static readonly Fraction Empty = new Fraction();

        public Fraction(int nominator) : this(nominator, 1) { }
        public Fraction(int nominator, int denominator) { Nominator = nominator; Denominator = denominator; }

        public int Nominator { get; private set; }
        public int Denominator { get; private set; }
        public bool IsEmpty { get { return Denominator == 0; } }
        /// <summary>Nominator / Denominator, 0 when empty.</summary>
        public double Ratio { get { return Denominator == 0 ? 0.0 : (double)Nominator / Denominator; } }

        public Fraction Reduce()
        {
            int a = Math.Abs(Nominator), b = Math.Abs(Denominator);
            // Euclid's algorithm leaves the greatest common divisor in a: for 1920/1080 the
            // remainders are 840, 240, 120, 0, so a is 120 and the result is 16/9.
            while (b != 0) { int t = a % b; a = b; b = t; }
            // A divisor of 1 needs no change; a is 0 only for 0/0, which comes back unchanged,
            // while 0/5 reduces to 0/1.
            return a <= 1 ? this : new Fraction(Nominator / a, Denominator / a);
        }

        /// <summary>Reads "n:d", "n/d" or "n".</summary>
        public static bool TryParse(string s, out Fraction result)
        {
            result = Empty;
            if (string.IsNullOrEmpty(s)) return false;
            // Splitting on either separator accepts "16:9", "30000/1001" or "25"; three or more
            // parts fail.
            string[] parts = s.Split(':', '/');
            // d stays 1 when only one number is given, so "25" becomes 25/1.
            int n, d = 1;
            if (parts.Length > 2 || !int.TryParse(parts[0].Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out n)
                || (parts.Length == 2 && !int.TryParse(parts[1].Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out d)))
                return false;
            result = new Fraction(n, d);
            return true;
        }

        public bool Equals(Fraction other) { return Nominator == other.Nominator && Denominator == other.Denominator; }
        public override bool Equals(object obj) { return obj is Fraction && Equals((Fraction)obj); }
        public override int GetHashCode() { return Nominator * 397 ^ Denominator; }
        public static bool operator ==(Fraction a, Fraction b) { return a.Equals(b); }
        public static bool operator !=(Fraction a, Fraction b) { return !a.Equals(b); }
        public override string ToString() { return Nominator + ":" + Denominator; }
    }
}
