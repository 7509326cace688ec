/*
 * Adapts one downloaded Steam leaderboard row to ILeaderboardEntry, keeping the raw entry struct
 * and its details array. The player's name and IGamer are looked up from the Steam user ID when
 * asked for. An attached file is fetched asynchronously: DownloadAttachedFile registers
 * FileDownloaded on the manager's shared call result, and FileDownloaded reads the bytes and hands
 * them to the stored callback.
 */
using System;
using System.Collections.Generic;
using Lorrevia.Game.Scores;
using Steamworks;
using UnityEngine;

namespace Lorrevia.Game.Steam.Scores
{
    internal class SteamLeaderboardEntry : ILeaderboardEntry
    {
        private LeaderboardEntry_t entry;
        private IGamer gamer;
        private int[] details;
        private Action<byte[]> fileReceivedHandler;

        public SteamLeaderboardEntry(LeaderboardEntry_t entry, int[] details)
        {
            this.entry = entry;
            this.details = details;
        }

        public int GlobalRank
        {
            // Reported zero-based, so the top entry gives 0.
            get { return entry.m_nGlobalRank - 1; } //starts at 1 on steam
        }

        public string Gamertag
        {
            get { return SteamFriends.GetFriendPersonaName(entry.m_steamIDUser); }
        }

        public IGamer GetGamer()
        {
            // Created on first use and reused afterwards.
            if (gamer == null)
                gamer = new SteamGamer(Gamertag, entry.m_steamIDUser, false);
            return gamer;
        }

        public bool CompareGamer(string gamertag)
        {
            return (gamertag == Gamertag);
        }

        public int Score
        {
            get { return entry.m_nScore; }
        }

        public IList<int> ExtraData
        {
            get { return details; }
        }

        public DateTime Date
        {
            // Steam entries carry no date, so every entry returns a DateTime of zero ticks.
            get { return new DateTime(0); }
        }

        public bool DownloadAttachedFile(Action<byte[]> fileReceivedHandler)
        {
            var handle = entry.m_hUGC;
            // Returns false without registering anything when the row has no attached file; the
            // handler is then never called.
            if (handle == UGCHandle_t.Invalid)
            {
                return false;
            }

            this.fileReceivedHandler = fileReceivedHandler;
            var call = SteamRemoteStorage.UGCDownload(handle, 0);
            SteamPlatformInterface.SetCallResult(call,
                                                 ((SteamLeaderboardManager)
                                                  PlatformInterface.Instance.LeaderboardManager).UGCDownloadedCallResult,
                                                 RemoteStorageDownloadUGCResult_t.k_iCallback, FileDownloaded);
            return true;
        }

        private void FileDownloaded(RemoteStorageDownloadUGCResult_t args, bool ioFailure)
        {
            if (args.m_hFile != entry.m_hUGC) //in case we request callbacks for multiple leaderboards
                return;

            // On a failed download the callback receives null and is cleared.
            if (args.m_eResult != EResult.k_EResultOK)
            {
                fileReceivedHandler(null);
                fileReceivedHandler = null;
                return;
            }

            var size = args.m_nSizeInBytes;
            var file = new byte[size];
            // Reads from offset 0 up to the reported size and closes the handle; a zero-byte read
            // is passed on as null, the same as a failure.
            var bytesRead = SteamRemoteStorage.UGCRead(entry.m_hUGC, file, size, 0,
                                                       EUGCReadAction.k_EUGCRead_Close);
            if (bytesRead == 0)
                file = null;

            fileReceivedHandler(file);
            fileReceivedHandler = null;
        }
    }
}
