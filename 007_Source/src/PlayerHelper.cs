/*
 * Picks a player from the PVR manager for a set of channels and optionally acquires it, and finds
 * the running recorder linked to a player. AllocPvrPlayer holds the manager's lock while it tries
 * up to three searches in a fixed order: a free player, then a free preview player on a running
 * recorder's channel, then any running player that can select the channel. The flags choose which
 * searches run, and the first non-null result stops the rest.
 */
using System;
using System.Collections.Generic;

using WELTETIX.TV.Channels;
using WELTETIX.TV.PvrManager;
using WELTETIX.TV.Helper;

namespace WELTETIX.TV.Assistant
{
    public class PlayerHelper
    {
        /// <summary>
        /// Returns null when no enabled search finds a player, or when the flags enable none of
        /// them.
        /// </summary>
        public static IPlayer AllocPvrPlayer(IPvrManager pvrMgr, IList<IChannelBase> channels, PlayerAllocFlags flags)
        {
            IPlayer player = null;
            // The lock is taken before the try, so the finally releases it only once it is held.
            pvrMgr.Lock();
            try
            {
                // following code must lie inside of lock in order to garantee, that the players wont change during scanning

                // get first free player
                if (player == null && (flags & PlayerAllocFlags.AvailableOnly) != 0)
                    player = __AllocFirstFreePlayer(pvrMgr, channels);

                // get player part of recorder preview
                if (player == null && (flags & PlayerAllocFlags.RecorderPreview) != 0)
                    player = __AllocFreeRecorderPreview(pvrMgr, channels);

                // get any suitable player (might be running recorder, or recorder preview but not stopped)
                if (player == null && (flags & PlayerAllocFlags.OtherPlayer) != 0)
                    player = __AllocAnyPlayer(pvrMgr, channels);

                // Acquiring inside the lock means the player is chosen and acquired without the
                // manager's players changing in between.
                if (player != null && (flags & PlayerAllocFlags.NoAcquire) == 0)
                    player.Acquire();
            }
            catch (Exception ex)
            {
                // The exception is traced and not rethrown, so the method returns whatever player
                // was chosen so far, which may be null.
                QUASL.PTrace.DERR(ex.ToString());
            }
            finally
            {
                pvrMgr.Unlock();
            }
            return player;
        }

        static IPlayer __AllocFirstFreePlayer(IPvrManager pvrMgr, IList<IChannelBase> channels)
        {
            GetObjFlags flags = (GetObjFlags.Free | GetObjFlags.Alternative);

            // Asks for at most one free or alternative player among the given channels.
            IList<IPlayer> players = pvrMgr.GetPlayers(channels, 1, flags | GetObjFlags.SelectWELTETIXChannelCapability);
            if (players.Count > 0)
                return players[0];
            return null;
        }

        static IPlayer __AllocFreeRecorderPreview(IPvrManager pvrMgr, IList<IChannelBase> channels)
        {
            // uint.MaxValue sets no limit, so every running recorder for the channels is checked.
            IList<IRecorder> recorders = pvrMgr.GetRecorders(channels, uint.MaxValue, GetObjFlags.Running);
            GetObjFlags flags = GetObjFlags.Preview | GetObjFlags.Free | GetObjFlags.Running;

            // The player query uses each recorder's current channel, not the requested list, and
            // the first recorder with a matching preview player wins.
            foreach (IRecorder recorder in recorders)
            {
                // check any recorders current channel:
                IChannelBase chan = recorder.CurrentChannelOfRunningDevice;

                // is there a playable device waiting for recorders preview
                IList<IPlayer> players = pvrMgr.GetPlayers(chan, 1, flags);
                if (players.Count > 0)
                    return players[0];
            }
            return null;
        }

        static IPlayer __AllocAnyPlayer(IPvrManager pvrMgr, IList<IChannelBase> channels)
        {
            GetObjFlags flags = (GetObjFlags.Running | GetObjFlags.Alternative);

            // Each returned player's capability bit is checked again, and the first player that
            // has it is returned.
            IList<IPlayer> players = pvrMgr.GetPlayers(channels, uint.MaxValue, flags | GetObjFlags.SelectWELTETIXChannelCapability);
            foreach (IPlayer player in players)
            {
                if ((player.Capabilities & PvrMgrObjCaps.SelectWELTETIXChannel) != 0)
                    return player;
            }
            return null;
        }

        public static IRecorder GetAssociatedRecorder(IPvrManager pvrMgr, IPlayer player)
        {
            IRecorder rec = null;
            if (player != null)
            {
                IList<IRecorder> recs = pvrMgr.GetRecorders(player, 1, GetObjFlags.Running | GetObjFlags.LinkedOnly);
                // The first linked recorder is accepted only if its device name matches the
                // player's under a case-sensitive comparison; a null player gives null.
                if (recs.Count > 0 && (String.Compare(player.DeviceName, recs[0].DeviceName) == 0))
                    rec = recs[0];
            }
            return rec;
        }
    }
}
