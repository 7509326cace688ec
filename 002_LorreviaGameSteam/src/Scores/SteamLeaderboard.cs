/*
 * Wraps one Steam leaderboard handle for a single score location and serves pages of scores to
 * callers through an asynchronous handler. RequestScores first tries a local buffer holding the
 * last downloaded block of entries. When that buffer is stale or does not cover the request, it
 * asks Steam for a block and stores the pending handler in fields.
 * leaderboard_LeaderboardEntriesReceived then refills the buffer, recomputes the rank range it
 * covers and slices out the part the caller asked for. Submitting a score with a file runs a chain
 * of Steam call results: score upload, remote storage write and share, then attaching the shared
 * file to the entry, all using CallResult objects owned by SteamLeaderboardManager.
 */
using System;
using System.Collections.Generic;
using Lorrevia.Game.Scores;
using Lorrevia.Utils;
using Steamworks;
using UnityEngine;

namespace Lorrevia.Game.Steam.Scores
{
    internal class SteamLeaderboard : ILeaderboard
    {
        /// <summary>
        /// Block size for a global download; a request for fewer rows is widened to this many so
        /// that nearby pages can later be served from the buffer.
        /// </summary>
        private const int ScoresPerRequest = 100;
        /// <summary>
        /// Seconds a downloaded buffer stays usable before RequestScores downloads again.
        /// </summary>
        private const float UpdateTime = 30.0f;
        private ScoreLocations location;
        private ScorePeriod period;
        private SteamLeaderboard_t leaderboard;
        private SteamLeaderboardManager manager;
        /// <summary>
        /// Starting one UpdateTime in the past means the elapsed time exceeds UpdateTime once any
        /// real time has passed, so the first request downloads instead of reading the empty
        /// buffer.
        /// </summary>
        private float lastUpdate = -UpdateTime;

        /// <summary>
        /// Both are one-based Steam ranks and stay -1 until the first download arrives;
        /// bufferedEntries[0] holds the entry of rank minRank.
        /// </summary>
        private int minRank; //lowest rank found in local storage
        private int maxRank; //highest rank found in local storage
        private List<ILeaderboardEntry> bufferedEntries;

        /// <summary>
        /// requestedStartRank (one-based) and requestedCount remember what the caller asked for,
        /// because the download usually covers a wider block that the received handler must cut
        /// back.
        /// </summary>
        private int requestedStartRank;
        private int requestedCount;

        /// <summary>
        /// Read from Steam at construction for non-friend locations; for Friends it stays 0 until a
        /// download sets it to the number of friend entries returned.
        /// </summary>
        private int entryCount; //entries in the leaderboard

        /// <summary>
        /// Only one pending handler is kept, so a later request made before Steam answers replaces
        /// the handler and parameters of the earlier one.
        /// </summary>
        private LeaderboardScoreRequestHandler entriesReceivedHandler;
        private object entriesReceivedHandlerParameters;

        /// <summary>
        /// Pending files keyed by the score they were submitted with, waiting for the score upload
        /// result.
        /// </summary>
        private List<KeyValuePair<int, byte[]>> attachedFiles = new List<KeyValuePair<int, byte[]>>(1);

        public SteamLeaderboard(SteamLeaderboardManager manager, SteamLeaderboard_t leaderboard, ScoreLocations requestedScoreLocations)
        {
            this.manager = manager;
            this.leaderboard = leaderboard;
            location = requestedScoreLocations;
            period = ScorePeriod.AllTime;

            bufferedEntries = new List<ILeaderboardEntry>(ScoresPerRequest);
            minRank = -1;
            maxRank = -1;

            if (requestedScoreLocations != ScoreLocations.Friends)
                entryCount = SteamUserStats.GetLeaderboardEntryCount(leaderboard);
            else
                entryCount = 0;
        }

        private void leaderboard_LeaderboardEntriesReceived(LeaderboardScoresDownloaded_t args, bool ioFailure)
        {
            // Every leaderboard registers its handler on the manager's shared call result, so
            // results belonging to other leaderboards are ignored here.
            if (args.m_hSteamLeaderboard != leaderboard)
                return;

            var count = args.m_cEntryCount;
            Debug.Log("Received " + count + " entries from Steam");

            // The buffer is replaced, not merged, so it holds exactly the last downloaded block.
            bufferedEntries.Clear();
            var minGlobalRank = int.MaxValue;
            var maxGlobalRank = int.MinValue;
            for (var i = 0; i < count; i++)
            {
                LeaderboardEntry_t entry;
                // A fresh array per entry because each SteamLeaderboardEntry keeps its own
                // details; its length is the manager's MaxScoreDetails.
                var details = new int[manager.MaxScoreDetails];
                SteamUserStats.GetDownloadedLeaderboardEntry(args.m_hSteamLeaderboardEntries, i, out entry, details,
                                                             manager.MaxScoreDetails);

                minGlobalRank = System.Math.Min(minGlobalRank, entry.m_nGlobalRank);
                maxGlobalRank = System.Math.Max(maxGlobalRank, entry.m_nGlobalRank);

                bufferedEntries.Add(new SteamLeaderboardEntry(entry, details));
            }

            // For Friends the buffer is the whole friend list, so positions 1..count act as ranks
            // and count becomes the board size; for Global the block's real rank span is used,
            // with 1..1 when nothing came back.
            switch (location)
            {
                case ScoreLocations.Friends:
                    minRank = 1;
                    maxRank = count;
                    entryCount = count;
                    break;
                    
                case ScoreLocations.Global:
                    minRank = count > 0 ? minGlobalRank : 1;
                    maxRank = count > 0 ? maxGlobalRank : 1;
                    break;
            }

            if (entriesReceivedHandler != null)
            {
                // Turns the requested rank into a buffer index, with the bounds 0 and Count-1
                // passed to GameMath.Clamp. For example, minRank 206 and requestedStartRank 251
                // give index 45, and count2 holds requestedCount to what remains after that index.
                int startIndexInRange = GameMath.Clamp(0, bufferedEntries.Count - 1, requestedStartRank - minRank);
                int count2 = GameMath.Clamp(0, bufferedEntries.Count - startIndexInRange, requestedCount);
                var entries = bufferedEntries.GetRange(startIndexInRange, count2);
                // The reported first index is zero-based: minRank 206 plus 45 minus 1 gives 250,
                // the same startIndex the caller passed.
                entriesReceivedHandler(this, LeaderboardRequestResult.Success, entries, minRank + startIndexInRange - 1, entryCount,
                                       entriesReceivedHandlerParameters);
            }

            // Stamping the time only here, after a refill, starts the UpdateTime window during
            // which RequestScores may answer from the buffer.
            lastUpdate = Time.realtimeSinceStartup;
        }

        public ScoreLocations Location
        {
            get { return location; }
        }

        public ScorePeriod Period
        {
            get { return period; }
        }

        public string Name
        {
            get { return SteamUserStats.GetLeaderboardName(leaderboard); }
        }

        public int EntryCount
        {
            get { return entryCount; }
        }

        /// <summary>
        /// startIndex is zero-based and endIndex exclusive, so rank = index + 1 and the row count
        /// is endIndex - startIndex; a null handler makes the call do nothing at all.
        /// </summary>
        public void RequestScores(int startIndex, int endIndex, object parameters,
                                  LeaderboardScoreRequestHandler entriesReceivedHandler)
        {
            if (entriesReceivedHandler != null)
            {
                bool needsNewData = (Time.realtimeSinceStartup - lastUpdate > UpdateTime);

                if (needsNewData == false)
                {
                    // The buffer is used when it starts at or before the first requested rank and
                    // either reaches endIndex or already runs to the end of the board (maxRank ==
                    // entryCount), in which case the reply is just shorter.
                    if (startIndex + 1 >= minRank)
                    {
                        if (endIndex <= maxRank || maxRank == entryCount)
                        {
                            //we have cached version, return it
                            var startIndexInRange = startIndex + 1 - minRank;
                            // The slice is limited to what the buffer still holds after
                            // startIndexInRange.
                            var count = System.Math.Min(endIndex - startIndex, bufferedEntries.Count - startIndexInRange);
                            Debug.Log("Retrieving cached entries (start " + startIndex + " end " + endIndex + " minRank " +
                                      minRank + " maxRank " + maxRank + " (from " + startIndexInRange + ", count " + count + ")");
                            entriesReceivedHandler(this, LeaderboardRequestResult.Success,
                                                   bufferedEntries.GetRange(startIndexInRange, count),
                                                   minRank + startIndexInRange - 1, entryCount, parameters);
                            return;
                        }
                    }
                }

                //we dont have the requested entries so request from leaderboard. have to request from start
                this.entriesReceivedHandler = entriesReceivedHandler;
                entriesReceivedHandlerParameters = parameters;

                // Only Friends and Global issue a download; any other location stores the handler
                // but requests nothing.
                switch (location)
                {
                    case ScoreLocations.Friends:
                        requestedStartRank = startIndex + 1;
                        requestedCount = (endIndex - startIndex);
                        Debug.Log("Requesting friend entries to Steam");

                        // Friends downloads ask for the whole range 0 to int.MaxValue - 1, so the
                        // full friend list lands in the buffer and later pages can come from it.
                        var result = SteamUserStats.DownloadLeaderboardEntries(leaderboard,
                                                                               ELeaderboardDataRequest.
                                                                                   k_ELeaderboardDataRequestFriends, 0,
                                                                               int.MaxValue - 1);
                        SteamPlatformInterface.SetCallResult(result, manager.LeaderboardScoresDownloadedCallResult,
                                      LeaderboardScoresDownloaded_t.k_iCallback,
                                      leaderboard_LeaderboardEntriesReceived);

                        break;

                    case ScoreLocations.Global:
                        var numRequested = (endIndex - startIndex);
                        // Centres the requested rows in a 100-row block: for startIndex 250 and
                        // endIndex 260, extra is 90, minIndex is max(0, 250 - 45) = 205 and
                        // maxIndex is 305; near the top the block starts at 0 instead.
                        var extra = ScoresPerRequest - numRequested;
                        var minIndex = System.Math.Max(0, startIndex - extra/2);
                        var maxIndex = minIndex + ScoresPerRequest;

                        requestedStartRank = startIndex + 1;
                        requestedCount = numRequested;

                        Debug.Log("Requesting entries to Steam (minindex " + minIndex + " maxindex " + maxIndex);

                        var result2 = SteamUserStats.DownloadLeaderboardEntries(
                            leaderboard,
                            ELeaderboardDataRequest.k_ELeaderboardDataRequestGlobal,
                            minIndex,
                            maxIndex);
                        SteamPlatformInterface.SetCallResult(result2, manager.LeaderboardScoresDownloadedCallResult,
                                      LeaderboardScoresDownloaded_t.k_iCallback,
                                      leaderboard_LeaderboardEntriesReceived);
                        break;
                }
            }
        }

        /// <summary>
        /// Always downloads, without checking the buffer; the result still goes through
        /// leaderboard_LeaderboardEntriesReceived, so it replaces the buffer and rank range that
        /// later RequestScores calls rely on.
        /// </summary>
        public void RequestScoresAroundPlayer(PlayerIndex playerIndex, int rowsBelow, int rowsAfter, object parameters,
                                              LeaderboardScoreRequestHandler entriesReceivedHandler)
        {
            if (entriesReceivedHandler != null)
            {
                this.entriesReceivedHandler = entriesReceivedHandler;
                entriesReceivedHandlerParameters = parameters;

                // Rows before the player, the player's own row and rows after: rowsBelow 2 and
                // rowsAfter 3 give 6.
                int count = rowsAfter + rowsBelow + 1;

                requestedStartRank = 1;
                requestedCount = count;

                var result = SteamUserStats.DownloadLeaderboardEntries(
                    leaderboard,
                    ELeaderboardDataRequest.k_ELeaderboardDataRequestGlobalAroundUser,
                    -rowsBelow,
                    rowsAfter);
                SteamPlatformInterface.SetCallResult(result, manager.LeaderboardScoresDownloadedCallResult,
                              LeaderboardScoresDownloaded_t.k_iCallback, leaderboard_LeaderboardEntriesReceived);
            }
        }

        /// <summary>
        /// No call result is registered, so nothing reacts to the outcome; overwrite forces the new
        /// score in, otherwise Steam keeps the better of the old and new scores.
        /// </summary>
        public void SubmitScore(PlayerIndex playerIndex, int score, List<int> extraData, bool overwrite = false)
        {
            SteamUserStats.UploadLeaderboardScore(leaderboard,
                                                  (overwrite)
                                                      ? ELeaderboardUploadScoreMethod.k_ELeaderboardUploadScoreMethodForceUpdate
                                                      : ELeaderboardUploadScoreMethod.k_ELeaderboardUploadScoreMethodKeepBest,
                                                  score, extraData.ToArray(), extraData.Count);
        }

        public void SubmitScore(PlayerIndex playerIndex, int score, List<int> extraData, byte[] attachedFile, bool overwrite = false)
        {
            //we will upload score to and when we have one of them we can upload the file
            //when we receive the callback set attachment
            var call = SteamUserStats.UploadLeaderboardScore(leaderboard,
                                                  (overwrite)
                                                      ? ELeaderboardUploadScoreMethod.k_ELeaderboardUploadScoreMethodForceUpdate
                                                      : ELeaderboardUploadScoreMethod.k_ELeaderboardUploadScoreMethodKeepBest,
                                                  score, extraData.ToArray(), extraData.Count);

            // A file is queued only when none is pending; while one waits, further calls still
            // upload their scores but their files are not kept.
            if (attachedFiles.Count == 0)
            {
                SteamPlatformInterface.SetCallResult(call, manager.LeaderboardScoreUploadedCallback,
                          LeaderboardScoreUploaded_t.k_iCallback, leaderboard_LeaderboardScoreUploaded);
                //we do file after score bc it seems to be the side effect of the success callback
                //we want to keep the data in byte array bc thats all we want
                attachedFiles.Add(new KeyValuePair<int, byte[]>(score, attachedFile));
            }
        }

        private void leaderboard_LeaderboardScoreUploaded(LeaderboardScoreUploaded_t args, bool ioFailure)
        {
            if (args.m_hSteamLeaderboard != leaderboard)
                return;

            // If Steam kept the older score, no file is shared, and the pending entry is removed
            // from the list.
            if (args.m_bSuccess == 0 || args.m_bScoreChanged == 0)
            {
                // Clearing the whole list also drops the pending file when the upload failed,
                // which lets the next SubmitScore with a file queue again.
                attachedFiles.Clear();
                return;
            }

            //find file w the same name as we saved to find the score, and apply it
            byte[] fileToSave = null;
            // The file is matched by the score value Steam reports, so it is found only when that
            // equals the score submitted with it.
            for (int i = 0; i < attachedFiles.Count; i++)
            {
                var p = attachedFiles[i];
                if (p.Key == args.m_nScore)
                {
                    fileToSave = p.Value;
                    attachedFiles.RemoveAt(i);
                    break;
                }
            }
            if (fileToSave == null)
                return;

            //upload file
            const string remoteStorageFilename = "Leaderboards";
            // One remote storage path per leaderboard name, for example "Leaderboards/Level1.dat",
            // so every new attachment is written to the same file before sharing.
            string path = remoteStorageFilename + "/" + Name + ".dat";

            SteamRemoteStorage.FileWrite(path, fileToSave, fileToSave.Length);

            // Sharing is asynchronous; the resulting file handle arrives in
            // RemoteStorage_FileShared.
            var fileSharedCall = SteamRemoteStorage.FileShare(path);
            SteamPlatformInterface.SetCallResult(fileSharedCall, manager.FileSharedCallResult, RemoteStorageFileShareResult_t.k_iCallback,
                          RemoteStorage_FileShared);
        }

        private void RemoteStorage_FileShared(RemoteStorageFileShareResult_t args, bool ioFailure)
        {
            if (args.m_eResult != EResult.k_EResultOK)
            {
                return;
            }

            // Attaches the shared file handle to the current user's entry on this board, which is
            // the handle SteamLeaderboardEntry.DownloadAttachedFile later reads back.
            SteamUserStats.AttachLeaderboardUGC(leaderboard, args.m_hFile);
        }
    }
}
