using Logic.Events;
using Logic.Mode;
using Lorrevia.Game;
using System;
using System.Collections.Generic;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Menu
{
    /// <summary>
    /// Fills the main menu news label, showing either the first active event with a countdown clock
    /// or, when none is running, a countdown to the next event if it starts within a week.
    /// </summary>
    class NewsPanel : MonoBehaviour
    {
        /// <summary>
        /// Label for the general news
        /// </summary>
        public TextMeshProUGUI NewsLabel;

        /// <summary>
        /// Current event (if occurring)
        /// </summary>
        [Header("Event Properties")]
        public GameObject EventGroup;
        public TextMeshProUGUI EventTitle;
        public Image EventImage;
        public HudRoundProgress EventClock;

        [Header("Upcoming Event Properties")]
        public GameObject UpcomingEventsGroup;
        public TextMeshProUGUI EventCountdown;

        public void UpdateText()
        {
            StringBuilder allText = new StringBuilder();

            //Hide the upcoming event group by default
            UpcomingEventsGroup.SetActive(false);

            bool hasActiveEvent = false;

            //If there is an active event
            if(FarmManager.HasInstance)
            {
                List<EventProgress> activeEvents = FarmManager.Instance.ActiveEvents;
                if (activeEvents != null && activeEvents.Count > 0)
                {
                    //Set the variable so we don't reset it later
                    hasActiveEvent = true;

                    //Show the group
                    EventGroup.SetActive(true);

                    //Get the first event for now
                    EventProgress progress = activeEvents[0];

                    //Set the event title
                    EventTitle.text = QuestLogScreen.GetEventTitle(progress);

                    //Setup the text
                    allText.Append(QuestLogScreen.GetEventDescription(progress));
                    
                    //Get the times
                    DateTime curTime = (DateTime)PlatformInterface.Instance.CurrentTime;
                    // Dates are resolved against the platform's current time, so the countdown
                    // follows that clock rather than the local system clock.
                    progress.Event.GetDates(curTime, out DateTime startDate, out DateTime endDate);

                    //Start and end timestamps
                    uint maxCountdown = (uint)Math.Round((endDate - startDate).TotalSeconds);
                    // Seconds left until the event ends; the clock fill is the elapsed share, e.g.
                    // a 100000 second event with 25000 left fills to 0.75.
                    uint curCountdown = (uint)Math.Round((endDate - curTime).TotalSeconds);

                    //Setup the sum of time
                    StringBuilder sb = new StringBuilder();
                    FarmHelper.FormatTimeSingle(curCountdown, sb);

                    //Set the clock fill amount
                    float fillAmount = 1f - (float)curCountdown / (float)maxCountdown;
                    EventClock.SetProgress(fillAmount, true);

                    //Set the label and image
                    FarmHelper.SetLabelText(EventClock.Label, sb);
                    EventImage.sprite = QuestLogScreen.GetEventPhoto(progress);
                }
                else
                {
                    // Only values above zero count as an upcoming event; zero or less leaves the
                    // upcoming group hidden.
                    int curCountdown = EventManager.GetSecondsToClosestEventStart();
                    //If there is a closest countdown
                    if(curCountdown > 0)
                    {
                        int minutes = curCountdown / 60;
                        int hours = minutes / 60;
                        // Whole days by integer division, so 7 days and 23 hours still counts as 7
                        // and passes the week check.
                        int days = hours / 24;

                        //If within a week (1 week = 7 days)
                        if(days <= 7)
                        {
                            StringBuilder sb = new StringBuilder();
                            FarmHelper.FormatTimeSingle((uint)curCountdown, sb);

                            UpcomingEventsGroup.SetActive(true);
                            FarmHelper.SetLabelText(EventCountdown, sb);
                        }
                    }
                }
            }

            // Also reached when FarmManager has no instance, so the event group is hidden and the
            // general news text is used.
            if(hasActiveEvent == false)
            {
                EventGroup.SetActive(false);
                allText.Append(Localization.Get("NewsPC", false));
            }
            
            //Give it some space
            allText.AppendLine();
            // Two line breaks leave a blank line between the body text and the footer.
            allText.AppendLine();

            //Append the footer
            allText.Append(Localization.Get("NewsPCFooter", false));

            //Set the label text
            NewsLabel.SetText(allText);
        }

        /// <summary>
        /// The text is built once on start and is not refreshed while the panel stays open.
        /// </summary>
        private void Start()
        {
            UpdateText();
        }
    }
}
