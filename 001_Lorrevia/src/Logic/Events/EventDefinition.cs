/*
 * Defines a seasonal event asset: the dates it runs, the items offered during it and its reward
 * tiers. CheckDate tests a date either against a fixed window built from the start and end years
 * or against a window repeated yearly, which may wrap past New Year. GetTier gives bounds-checked
 * access to the reward tiers.
 */
using System;
using System.Collections.Generic;
using Lorrevia.Utils;
using UnityEngine;
using Random = UnityEngine.Random;


namespace Logic.Events
{
    [CreateAssetMenu(fileName = "EventDefinition", menuName = "Definitions/Event")]
    public partial class EventDefinition : ScriptableObject
    {
        [Serializable]
        public class EventTier
        {
            public HarvestItemDefinition Item;
            public int RequiredItemCount;
            public List<ItemDefinition> Rewards;
        }
        
        public SeasonalEvents Event;
        private string eventId;
        public bool IsEnabled;
        
        [Header("Date Properties")]
        public int StartDay;
        public int StartMonth;
        public int StartYear;

        public int EndDay;
        public int EndMonth;
        public int EndYear;
        
        public bool RepeatYearly;

        [Header("Items Available during the Event")]
        public List<ItemDefinition> AvailableItems;
        
        [Header("Event Rewards")]
        public List<EventTier> RewardTiers;

        protected virtual void OnEnable()
        {
            // The event id is the asset's name, captured each time the asset is enabled.
            eventId = name;
        }

        public string EventId => eventId;

        /// <summary>
        /// Check if event fits into a date range
        /// </summary>
        public bool CheckDate(DateTime currentDate)
        {
            if (RepeatYearly)
            {
                // A wrap is detected only by month. With StartMonth equal to EndMonth the window
                // never wraps, even if EndDay is earlier than StartDay.
                bool endIsNextYear = EndMonth < StartMonth;

                int startDateYear = currentDate.Year;
                int endDateYear = currentDate.Year + (endIsNextYear ? 1 : 0);

                // For a December 20 to January 5 window on January 3, 2024, the month 1 ≤ 5 check
                // moves the window to December 20, 2023 through January 5, 2024. On December 25,
                // 2024 the window runs from December 20, 2024 to January 5, 2025.
                if (endIsNextYear && currentDate.Month <= EndMonth)
                {
                    startDateYear--;
                    endDateYear--;
                }

                DateTime eventStartDate = new DateTime(startDateYear, StartMonth, StartDay, 0, 0, 0, DateTimeKind.Utc);
                // The end is set to 23:59:59 so the whole end day counts. The DateTime constructor
                // throws for a date that doesn't exist in the computed year, such as February 29
                // in a non-leap year.
                DateTime eventEndDate = new DateTime(endDateYear, EndMonth, EndDay, 23, 59, 59, DateTimeKind.Utc);
            
                return currentDate >= eventStartDate && currentDate <= eventEndDate;
            }
            
            DateTime startDate = new DateTime(StartYear, StartMonth, StartDay, 0, 0, 0, DateTimeKind.Utc);
            DateTime endDate = new DateTime(EndYear, EndMonth, EndDay, 23, 59, 59, DateTimeKind.Utc);
            
            return currentDate >= startDate && currentDate <= endDate;
        }
        
        public EventTier GetTier(int index)
        {
            // Returns null when GameMath.Between rejects the index against 0 and Count - 1; an
            // empty tier list gives an upper bound of -1.
            bool hasTier = GameMath.Between(0, RewardTiers.Count - 1, index);

            if (!hasTier)
            {
                return null;
            }

            return RewardTiers[index];
        } 
    }
}
