/*
 * Finds Steam leaderboards by name and location and caches a SteamLeaderboard wrapper for each one
 * found. Lookups for boards not yet cached wait in a queue and go to Steam one at a time.
 * ProcessNextRequest sends the request at the head, and Leaderboards_LeaderboardReceived dequeues
 * it, builds and caches the wrapper, answers the caller and starts the next. The class also owns
 * the CallResult objects that SteamLeaderboard and SteamLeaderboardEntry pass to
 * SteamPlatformInterface.SetCallResult. BestPlace combines a board lookup with a one-row download
 * around the player.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lorrevia.Game.Scores;
using Steamworks;
using UnityEngine; //without this line, Debug.Log calls wont compile

namespace Lorrevia.Game.Steam.Scores
{
    internal class SteamLeaderboardManager : ILeaderboardManager
    {
        /// <summary>
        /// The queued form of a RequestLeaderboard call, kept until Steam answers for it.
        /// </summary>
        private struct LeaderboardRequest
        {
            public string Name;
            public LeaderboardRequestHandler Handler;
            public ScoreLocations Location;
            public object HandlerParameters;

            public LeaderboardRequest(string name, ScoreLocations location, LeaderboardRequestHandler handler,
                                      object parameters)
            {
                Name = name;
                Location = location;
                Handler = handler;
                HandlerParameters = parameters;
            }
        }

        private SteamPlatformInterface platform;
        /// <summary>
        /// One CallResult per Steam result type is shared by every leaderboard and entry; their
        /// handlers compare handles to pick out their own results.
        /// </summary>
        public CallResult<LeaderboardScoresDownloaded_t> LeaderboardScoresDownloadedCallResult;
        public CallResult<LeaderboardScoreUploaded_t> LeaderboardScoreUploadedCallback;
        public CallResult<RemoteStorageFileShareResult_t> FileSharedCallResult;
        public CallResult<RemoteStorageDownloadUGCResult_t> UGCDownloadedCallResult;

        /// <summary>
        /// A request stays at the head while Steam looks it up and is removed only when the find
        /// result arrives.
        /// </summary>
        private Queue<LeaderboardRequest> requestedScoreLocations = new Queue<LeaderboardRequest>();
        private SortModes sortMode;

        CallResult<LeaderboardFindResult_t> leaderboardReceivedCallback;
        /// <summary>
        /// Keyed by the name Steam reports plus the location, so one Steam board can have separate
        /// wrappers for Global and Friends, each with its own buffer.
        /// </summary>
        private Dictionary<KeyValuePair<string, ScoreLocations>, SteamLeaderboard> leaderboards =
            new Dictionary<KeyValuePair<string, ScoreLocations>, SteamLeaderboard>();

        /// <summary>
        /// Length of the details array allocated for each downloaded entry.
        /// </summary>
        private int maxScoreDetails = 10;

        public SteamLeaderboardManager(SteamPlatformInterface spi)
        {
            platform = spi;
            LeaderboardScoresDownloadedCallResult = CallResult<LeaderboardScoresDownloaded_t>.Create();
            LeaderboardScoreUploadedCallback = CallResult<LeaderboardScoreUploaded_t>.Create();

            leaderboardReceivedCallback = CallResult<LeaderboardFindResult_t>.Create(Leaderboards_LeaderboardReceived);
            FileSharedCallResult = CallResult<RemoteStorageFileShareResult_t>.Create();
            UGCDownloadedCallResult = CallResult<RemoteStorageDownloadUGCResult_t>.Create();
        }

        public bool SupportsPeriods
        {
            // Period arguments are accepted but not used; every wrapper reports
            // ScorePeriod.AllTime.
            get { return false; }
        }

        public SortModes SortMode
        {
            get { return sortMode; }
            set { sortMode = value; }
        }

        /// <summary>
        /// Cached boards are answered at once, inside this call; others are answered later from
        /// Leaderboards_LeaderboardReceived.
        /// </summary>
        public void RequestLeaderboard(PlayerIndex playerIndex, string name, ScoreLocations location, ScorePeriod period,
                                       object parameters, LeaderboardRequestHandler leaderboardReceivedHandler)
        {
            SteamLeaderboard leaderboard;
            if (
                leaderboards.TryGetValue(new KeyValuePair<string, ScoreLocations>(name, location),
                                         out leaderboard))
            {
                if (leaderboardReceivedHandler != null)
                    leaderboardReceivedHandler(leaderboard, LeaderboardRequestResult.Success, parameters);
            }
            else
            {
                requestedScoreLocations.Enqueue(new LeaderboardRequest(name, location, leaderboardReceivedHandler,
                                                                       parameters));
                // After enqueueing, a count of one means no other lookup is in flight, so this one
                // starts now; otherwise the running lookup's handler starts it when it finishes.
                if (requestedScoreLocations.Count <= 1) //otherwise we are processing another request
                    ProcessNextRequest();
            }
        }

        private void ProcessNextRequest()
        {
            // Peek rather than Dequeue: the entry must stay queued so the result handler can pair
            // it with the result, and so RequestLeaderboard sees the queue as busy.
            var request = requestedScoreLocations.Peek();
            // Any mode other than Ascending maps to descending; this and the numeric display type
            // are the settings Steam uses if it has to create the board.
            var SortMode = (sortMode == SortModes.Ascending)
                               ? ELeaderboardSortMethod.k_ELeaderboardSortMethodAscending
                               : ELeaderboardSortMethod.k_ELeaderboardSortMethodDescending;
            var call = SteamUserStats.FindOrCreateLeaderboard(request.Name, SortMode,
                                                              ELeaderboardDisplayType.k_ELeaderboardDisplayTypeNumeric);
            SteamPlatformInterface.SetCallResult(call, leaderboardReceivedCallback, LeaderboardFindResult_t.k_iCallback,
                          Leaderboards_LeaderboardReceived);
        }

        /// <summary>
        /// Results are paired with requests purely by queue order, which holds because only one
        /// lookup is sent at a time.
        /// </summary>
        private void Leaderboards_LeaderboardReceived(LeaderboardFindResult_t result, bool ioFailure)
        {
            var leaderboard = result.m_hSteamLeaderboard;
            Debug.Log("Leaderboard received: " + SteamUserStats.GetLeaderboardName(leaderboard) + " - Entries: " +
                      SteamUserStats.GetLeaderboardEntryCount(leaderboard));

            if (requestedScoreLocations.Count > 0)
            {
                var request = requestedScoreLocations.Dequeue();

                // With a zero handle the caller gets a null board and DoesNotExist, and nothing is
                // cached, so a later request for the same name looks it up again.
                if (leaderboard.m_SteamLeaderboard != 0) //to test the existence, theres no null
                {
                    var slb = new SteamLeaderboard(this, leaderboard, request.Location);
                    // Indexer assignment replaces any earlier wrapper stored under the same key.
                    leaderboards[new KeyValuePair<string, ScoreLocations>(slb.Name, slb.Location)] = slb;
                    if (request.Handler != null)
                        request.Handler(slb, LeaderboardRequestResult.Success, request.HandlerParameters);
                }
                else
                {
                    if (request.Handler != null)
                        request.Handler(null, LeaderboardRequestResult.DoesNotExist, request.HandlerParameters);
                }

                // Keeps draining the queue, starting requests that were added while this one was
                // in flight.
                if (requestedScoreLocations.Count > 0)
                {
                    ProcessNextRequest();
                }
            }
        }

        /// <summary>
        /// Reports the player's zero-based global rank and the board size to
        /// positionReceivedHandler, or -1 as the rank when none can be found; a null handler makes
        /// the call do nothing.
        /// </summary>
        public void BestPlace(PlayerIndex playerIndex, ScoreLocations location, ScorePeriod period, string leaderboardName,
                              object parameters, Action<int, int, object> positionReceivedHandler)
        {
            if (positionReceivedHandler == null)
                return;

            RequestLeaderboard(playerIndex, leaderboardName, location, period, parameters,
                               delegate(ILeaderboard il, LeaderboardRequestResult result, object parameters2)
                                   {
                                       if (il != null)
                                       {
                                           // Zero rows on either side requests only the player's
                                           // own row.
                                           il.RequestScoresAroundPlayer(playerIndex, 0, 0, parameters,
                                                                        delegate(ILeaderboard leaderboard,
                                                                                 LeaderboardRequestResult requestResult,
                                                                                 IEnumerable<ILeaderboardEntry> list,
                                                                                 int firstEntryIndex, int entryCount,
                                                                                 object parameters3)
                                                                            {
                                                                                if (list != null)
                                                                                {
                                                                                    if (list.Any())
                                                                                    {
                                                                                        var entry = list.First();
                                                                                        // GlobalRank is already zero-based; the outer
                                                                                        // parameters are passed, not those echoed back by
                                                                                        // the inner callbacks.
                                                                                        positionReceivedHandler(
                                                                                            entry.GlobalRank, entryCount,
                                                                                            parameters);
                                                                                    }
                                                                                    else //cant find, no results
                                                                                        positionReceivedHandler(-1,
                                                                                                                entryCount,
                                                                                                                parameters);
                                                                                }
                                                                                else //list wasnt returned, no data
                                                                                    positionReceivedHandler(-1,
                                                                                                            entryCount,
                                                                                                            parameters);
                                                                            });
                                       }
                                       else
                                       {
                                           // When the board could not be found, the rank is -1 and
                                           // the size 0.
                                           positionReceivedHandler(-1, 0, parameters);
                                       }
                                   });
        }

        public int MaxScoreDetails
        {
            get { return maxScoreDetails; }
            set { maxScoreDetails = value; }
        }

        public bool SupportsScoreDetails
        {
            get { return true; }
        }

        /// <summary>
        /// Nothing is released here; the CallResult objects and cached boards stay referenced.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
