using System;

namespace WELTETIX.Misc.Media
{
    /// <summary>
    /// Volume control conversion methods
    /// 
    /// Emulates the speaker "volume up/down" behavior which results in a logarithmic volume increase/decrease.
    /// Implemented with the following formula:
    /// 
    /// f(x) = a * log(b1 * x + b0)
    /// 
    /// Constants are solved for 2 simple conditions:
    /// 
    /// m --> f(m) = 0
    /// n --> f(n) = attenuation
    /// 
    /// Constant parameter m and n define the start (0) and the end/attenuation (e.g. 40dB) at the output.      
    /// </summary>        
    public class VolumeControl
    {       
        #region Public Constructors

        /// <summary>
        /// With these constants f(0) = n and f(1) = m. If m equals n, b1 becomes 0 and Inverse
        /// divides by zero.
        /// </summary>
        public VolumeControl(double m, double n, double attenuation)
        {
            // Calclate a constant
            m_A = attenuation / Math.Log(2);

            // Calculate b constants 
            m_b0 = Math.Exp(n / m_A);
            m_b1 = Math.Exp(m / m_A) - m_b0;
        }

        #endregion
        
        #region Public Methods

        public double Convert(double volume)
        {
            // Convert volume from [-10000..0] --> [0..1]
            volume += 10000;
            // Example: -10000 gives x = 0, so the result is 100 * n; 0 gives x = 1, so the result
            // is 100 * m.
            volume /= 10000;

            // Convert with function..
            return 100 * m_A * Math.Log(m_b1 * volume + m_b0);
        }

        public double Inverse(double volume)
        {
            // This is the algebraic inverse of Convert(double), up to floating point error.
            return 10000 * (Math.Exp(volume / (100 * m_A)) - m_b0) / m_b1 - 10000;
        }

        public int Convert(int volume)
        {
            // The cast truncates toward zero, so a round trip through the int overloads can be off
            // by one.
            return (int) Convert((double) volume);
        }

        public int Inverse(int volume)
        {
            return (int) Inverse((double) volume);
        }
        
        #endregion
        
        #region Private Fields
        
        private double m_A;
        private double m_b0;
        private double m_b1;
        
        #endregion
    }
}
