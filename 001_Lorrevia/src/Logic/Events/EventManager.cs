/*
 * Loads every EventDefinition asset under the Events/ resources folder and answers date and lookup
 * queries about them. RefreshCollection must run before any query. It clears and refills two
 * collections: a dictionary keyed by EventId that holds every loaded event, and a list that holds
 * only the enabled ones. Id lookups and IsEventInProgress go through the dictionary, so they also
 * find disabled events. The enum lookup, the countdown and GetCurrentEvents scan only the enabled
 * list, all against PlatformInterface.Instance.CurrentTime.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Lorrevia.Game;

namespace Logic.Events
{
    public static class EventManager
    {
        /// <summary>
        /// Folder relative to a Resources root, passed to Resources.LoadAll; event assets must sit
        /// below it to be loaded.
        /// </summary>
        public const string EVENT_BASE = "Events/";

        /// <summary>
        /// Every loaded event by EventId, enabled or not. A duplicate EventId among the assets
        /// makes Dictionary.Add throw during loading.
        /// </summary>
        private static Dictionary<string, EventDefinition> eventDictionary = new Dictionary<string, EventDefinition>();

        /// <summary>
        /// Enabled events only, in load order; the scans below return the first match they find
        /// here.
        /// </summary>
        private static List<EventDefinition> eventList = new List<EventDefinition>();

        /// <summary>
        /// Returns the live list itself, so changes a caller makes to it affect every later query.
        /// </summary>
        public static List<EventDefinition> EventList
        {
            get
            {
                return eventList;
            }
        }

        public static void RefreshCollection()
        {
            // Clearing both collections first lets a refresh run again without Add throwing on ids
            // already present.
            eventDictionary.Clear();
            eventList.Clear();
            LoadItems(EVENT_BASE);
            Debug.Log("Event items loaded: " + eventDictionary.Values.Count);
        }

        public static EventDefinition GetEvent(string eventId)
        {
            EventDefinition seasonDefinal;
            // An unknown id leaves the result null, which callers treat as no such event; a null
            // id makes the dictionary throw.
            eventDictionary.TryGetValue(eventId, out seasonDefinal);
            return seasonDefinal;
        }

        public static EventDefinition GetEvent(SeasonalEvents seasonEvent)
        {
            // None always yields null without scanning; otherwise the first enabled event whose
            // Event matches wins.
            if (seasonEvent == SeasonalEvents.None) return null;
            foreach (var ed in eventList)
            {
                if(ed.Event == seasonEvent)
                {
                    return ed;
                }
            }

            return null;
        }

        /// <summary>
        /// Unknown ids count as not running; otherwise the definition's own CheckDate decides
        /// against the platform clock.
        /// </summary>
        public static bool IsEventInProgress(string eventId)
        {
            EventDefinition seasonDef = GetEvent(eventId);
            if (seasonDef == null)
                return false;
            var currDate = PlatformInterface.Instance.CurrentTime;
            return seasonDef.CheckDate(currDate);
        }


        /// <summary>
        /// Returns seconds until the nearest future start among enabled events, or -1 if none lies
        /// ahead. A yearly event whose start already passed is moved on by whole years, so it always
        /// counts. Example: start 1 March, now 2 March, next start is 1 March next year.
        /// </summary>
        public static int GetSecondsToClosestEventStart()
        {
            var currDate = PlatformInterface.Instance.CurrentTime;
            var minSeconds = -1;
            foreach (var ed in eventList)
            {
                // The start is midnight of the stored year, month and day; an impossible
                // combination makes the DateTime constructor throw.
                DateTime eventStartDate = new DateTime(ed.StartYear, ed.StartMonth, ed.StartDay);
                // A non-repeating event whose start has passed keeps its past date, which gives
                // negative seconds and is skipped below.
                while (ed.RepeatYearly && currDate > eventStartDate)
                {
                    eventStartDate = eventStartDate.AddYears(1);
                }

                // The cast truncates fractional seconds, so a start under one second away, or
                // exactly now, gives 0 and does not count.
                var seconds = (int)(eventStartDate - currDate).TotalSeconds;
                if (seconds > 0)
                {
                    if(minSeconds < 0 || seconds < minSeconds)
                    {
                        minSeconds = seconds;
                    }
                }
            }

            return minSeconds;
        }


        /// <summary>
        /// Builds a new list on each call, holding the enabled events whose CheckDate accepts the
        /// current time.
        /// </summary>
        public static List<EventDefinition> GetCurrentEvents()
        {
            var currDate = PlatformInterface.Instance.CurrentTime;
            List<EventDefinition> currentEvents = new List<EventDefinition>();
            foreach (var ed in eventList)
            {
                if (ed.CheckDate(currDate))
                {
                    currentEvents.Add(ed);
                }
            }

            return currentEvents;
        }

        private static void LoadItems(string path)
        {
            var loadedObjects = Resources.LoadAll<EventDefinition>(path);
            foreach(var lo in loadedObjects)
            {
                eventDictionary.Add(lo.EventId, lo);
                // Disabled events are still registered in the dictionary so id lookups find them,
                // but they stay out of the list used by the scans.
                if (!lo.IsEnabled)
                {
                    continue;
                }

                eventList.Add(lo);
            }
        }
    }
}
