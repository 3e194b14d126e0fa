namespace WELTETIX.TV.Assistant
{
    using System;

    [Flags]
    public enum PlayerAllocFlags
    {
        None = 0,
        AvailableOnly = 1,
        RecorderPreview = 2,
        OtherPlayer = 4,
        NoAcquire = 8,
        /// <summary>
        /// Contains the AvailableOnly bit, so every test for AvailableOnly also matches this value.
        /// </summary>
        NetworkInGraph = AvailableOnly | 16, // a free player that streams to the network

        // handy combinations
        DefaultDistanTv = AvailableOnly,
        /// <summary>
        /// Tries a free player, then a recorder preview, then any running player.
        /// </summary>
        DefaultApp = AvailableOnly | RecorderPreview | OtherPlayer,
    }

    [Flags]
    public enum RecorderAllocFlags
    {
        None = 0,
        NoAcquire = 1,
        AvailableOnly = 2,
        UsedByPlayer = 4,
        // what the recorder asks for: a free recorder, else one a player uses; only checking takes none
        ForInitialization = AvailableOnly, SuspendCards = UsedByPlayer, CheckTuning = NoAcquire,

        // handy combinations
        DefaultApp = UsedByPlayer | AvailableOnly,
    }
}
