/*
 * Tracks progress toward each reward tier of one event and saves or restores it as XML. An
 * EventProgress owns one EventTierProgress per tier. Each harvest is passed to CheckProgress,
 * which hands it to every tier, and a tier counts the amount only when the item is its own target.
 * The outer method merges the per-tier answers into one state, collects the rewards of tiers that
 * just reached their goal and lists the tiers that changed. FromXml resolves the event through
 * EventManager, so definitions must be loaded before saved progress is read.
 */
using System.Xml.Linq;
using UnityEngine;
using Lorrevia.Game;
using System.Collections.Generic;
using Lorrevia.Utils;

namespace Logic.Events
{
    public class EventProgress
    {
        /// <summary>
        /// Idle means nothing was counted; Updated means the target item was counted; FinishTrigger
        /// means this call carried a tier across its required count; Finished means the item was
        /// counted on a tier that was already complete.
        /// </summary>
        public enum EventProgressState
        {
            Idle,
            Updated,
            FinishTrigger,
            Finished,
        }

        private EventDefinition definition;

        private List<EventTierProgress> tierProgress;

        public EventProgress(EventDefinition definition)
        {
            this.definition = definition;
            // Creates one zeroed tracker per reward tier and stores each tier's position, so the
            // position can be saved and matched back through GetTier on load.
            tierProgress = new List<EventTierProgress>(definition.RewardTiers.Count);
            for(int i = 0; i < definition.RewardTiers.Count; i++)
            {
                EventDefinition.EventTier tier = definition.RewardTiers[i];
                tierProgress.Add(new EventTierProgress(tier, i));
            }
        }

        /// <summary>
        /// Parameterless constructor for FromXml, which sets the fields itself afterwards.
        /// </summary>
        private EventProgress()
        {
        }

        public EventDefinition Event
        {
            get
            {
                return definition;
            }
        }

        public List<EventTierProgress> TierProgress
        {
            get
            {
                return tierProgress;
            }
        }

        /// <summary>
        /// updatedTiers is cleared and refilled on every call, while rewards is only appended to,
        /// so the caller owns clearing it. FinishTrigger outranks Updated, and once any tier
        /// finishes no later tier lowers the result. Example: tier A needs 3 of an item and holds
        /// 2, tier B needs 5 and holds 0; a harvest of 1 makes A return FinishTrigger and add its
        /// rewards, B return Updated and join updatedTiers, and the call return FinishTrigger.
        /// </summary>
        public EventProgressState CheckProgress(HarvestItemDefinition item, uint amount, List<EventTierProgress> updatedTiers, List<ItemDefinition> rewards)
        {
            updatedTiers.Clear();
            var returnValue = EventProgressState.Idle;
            foreach (var tp in tierProgress)
            {
                var hret = tp.CheckProgress(item, amount);
                // A tier that returns Finished matches no case, so a tier that was complete before
                // this call adds nothing to the lists or the result.
                switch (hret)
                {
                    case (EventProgressState.FinishTrigger):
                        rewards.AddRange(tp.Tier.Rewards);
                        returnValue = EventProgressState.FinishTrigger;
                        break;
                    case (EventProgressState.Updated):
                        {
                            updatedTiers.Add(tp);
                            if (returnValue != EventProgressState.FinishTrigger)
                            {
                                returnValue = EventProgressState.Updated;
                            }
                        }
                        break;
                    case EventProgressState.Idle:
                        {
                            if (returnValue == EventProgressState.Finished)
                            {
                                returnValue = EventProgressState.Idle;
                            }
                            break;
                        }
                }
            }

            return returnValue;
        }

        public void ToXml(XElement xe)
        {
            // Writes the event id, then one Progress child per tier holding its index and amount,
            // which FromXml and ParseXml read back.
            xe.SetAttribute("id", Event.EventId);
            foreach (var tp in tierProgress)
            {
                XElement progress = new XElement("Progress");
                tp.ToXml(progress);

                xe.Add(progress);
            }
        }

        /// <summary>
        /// Returns null when the event id is no longer loaded. Tiers whose index no longer exists
        /// are left out of the list.
        /// </summary>
        public static EventProgress FromXml(XElement xe)
        {
            var id = xe.GetAttribute("id");
            var seasonEvent = EventManager.GetEvent(id);
            if (seasonEvent == null)
            {
                return null;
            }

            EventProgress seasonProgress = new EventProgress();
            seasonProgress.definition = seasonEvent;
            seasonProgress.tierProgress = new List<EventTierProgress>(seasonEvent.RewardTiers.Count);

            // Trackers exist only for tiers found in the XML, so the loaded list can be shorter
            // than RewardTiers and follows the saved order.
            foreach (var xe2 in xe.Elements())
            {
                var etp = EventTierProgress.ParseXml(xe2, seasonEvent);
                if (etp != null)
                {
                    seasonProgress.tierProgress.Add(etp);
                }
            }

            return seasonProgress;
        }

        public class EventTierProgress
        {
            private EventDefinition.EventTier tier;

            /// <summary>
            /// Position of this tier in RewardTiers; this is saved in place of the tier itself.
            /// </summary>
            private int index;

            /// <summary>
            /// Keeps counting past RequiredItemCount, so it can exceed the goal.
            /// </summary>
            private uint currentAmount;

            public EventTierProgress(EventDefinition.EventTier reward, int index)
            {
                tier = reward;
                this.index = index;
                currentAmount = 0;
            }

            private EventTierProgress()
            {

            }

            public EventDefinition.EventTier Tier
            {
                get
                {
                    return tier;
                }
            }

            public uint CurrentAmount
            {
                get
                {
                    return currentAmount;
                }
            }

            public bool Complete
            {
                get
                {
                    return currentAmount >= tier.RequiredItemCount;
                }
            }

            /// <summary>
            /// Only the tier's own item is counted. Example: required 10, current 8, amount 5: the
            /// tier was incomplete and now holds 13, so the call returns FinishTrigger; one more
            /// later gives 14 and returns Finished.
            /// </summary>
            public EventProgressState CheckProgress(HarvestItemDefinition item, uint amount)
            {
                var ret = EventProgressState.Idle;
                var oldState = Complete;
                if (item == tier.Item)
                {
                    currentAmount += amount;
                    ret = EventProgressState.Updated;
                    // Logs only while the tier was still incomplete before this call. It reads
                    // Rewards[0], so the tier must have at least one reward here.
                    if (!oldState)
                        Debug.Log("Event progress: " + item + " " + currentAmount + "/" + tier.RequiredItemCount + " " + tier.Rewards[0].Id);
                    if (Complete)
                    {
                        if (!oldState)
                        {
                            ret = EventProgressState.FinishTrigger;
                        }
                        else
                        {
                            ret = EventProgressState.Finished;
                        }
                    }
                }

                return ret;
            }

            public void ToXml(XElement xe)
            {
                xe.SetIntAttribute("index", index);
                xe.SetUIntAttribute("progress", currentAmount);
            }

            /// <summary>
            /// Returns null when GetTier finds no tier at the saved index, and FromXml drops it;
            /// the progress attribute is read only after that check.
            /// </summary>
            public static EventTierProgress ParseXml(XElement xe2, EventDefinition ed)
            {
                EventTierProgress etp = new EventTierProgress();
                etp.index = xe2.ParseIntAttribute("index");
                etp.tier = ed.GetTier(etp.index);

                if (etp.tier == null)
                {
                    return null;
                }
                etp.currentAmount = xe2.ParseUIntAttribute("progress");

                return etp;
            }
        }
    }
}
