namespace WELTETIX.Misc.Media
{
    /// <summary>Modulation of a digital channel (BDA numbering).</summary>
    public enum Modulation
    {
        /// <summary>
        /// Pinned to 20 to keep the BDA numbering named in the summary.
        /// </summary>
        _DVBSCQPSK = 20,
    }

}
