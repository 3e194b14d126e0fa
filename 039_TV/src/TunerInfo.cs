/*
 * Holds per-tuner-type settings for a country: two band table names and a tuning strategy, set
 * only within the assembly. ToString joins all three with spaces.
 */
namespace WELTETIX.TV.Helper
{
    public class TunerInfo
    {
        public string BandTableT { get; internal set; }

        public string BandTableC { get; internal set; }

        public Interop.TaldeVel.tagTuningStrategy TuningStrategy { get; internal set; }

        public override string ToString()
        {
            return string.Format("{0} {1} {2}", BandTableT, BandTableC, TuningStrategy);
        }
    }
}
