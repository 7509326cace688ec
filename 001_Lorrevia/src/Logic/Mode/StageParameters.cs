/*
 * Holds a stage's settings: a farm header that can be replaced at any time, and a list of player
 * selections that starts empty and only grows.
 */
using Logic.Farm;
using System.Collections.Generic;

namespace Logic.Mode
{
    class StageParameters
    {
        FarmHeader farm;
        List<PlayerSelection> players = new List<PlayerSelection>();

        public StageParameters()
        {
        }

        public FarmHeader Farm
        {
            get
            {
                return farm;
            }

            set
            {
                farm = value;
            }
        }

        public List<PlayerSelection> Players
        {
            get
            {
                return players;
            }
        }

        /// <summary>
        /// Appends with no duplicate or null check, so the order of calls sets the list order.
        /// </summary>
        public void AddSelection(PlayerSelection selection)
        {
            players.Add(selection);
        }
    }
}  
