using System.Collections.Generic;
using Logic.Farm;
using UnityEngine;
using UnityEngine.Networking;
using System;

namespace Logic.Mode
{
    /// <summary>
    /// A FarmHeader whose only known data is the headerId, but the actual data
    /// have to be downloaded from the server. Used when joining a farm that was not
    /// in local farm storage.
    /// </summary>
    public class RemoteFarmHeader : FarmHeader
    {
        private FarmData farmData;
        private List<RemotePlayerSpawnData> spawnData;
        private PlayerPermissions permissions;
        private FarmhandSelection farmhandSelection;
        private bool error;


        public RemoteFarmHeader()
        {
        }

        public RemoteFarmHeader(FarmData farmData)
        {
            this.farmData = farmData;
        }

        public FarmData FarmData
        {
            get { return this.farmData; }
        }

        public List<RemotePlayerSpawnData> SpawnData
        {
            get { return this.spawnData; }
        }

        public PlayerPermissions Permissions
        {
            get { return this.permissions; }
        }

        public override FarmhandSelection FarmhandSelection
        {
            get { return this.farmhandSelection; }
        }

        /// <summary>
        /// True once both the farm data and the spawn data have arrived, or an error was set.
        /// Permissions and farmhand selection are not checked.
        /// </summary>
        public bool Finished
        {
            get { return (this.farmData != null && this.spawnData != null) || this.error; }
        }

        /// <summary>
        /// An error makes this false even if all data arrived.
        /// </summary>
        public bool Success
        {
            get { return this.Finished && !this.error; }
        }

        public bool Error
        {
            get { return this.error; }
        }


        /// <summary>
        /// Always the origin with rotation 0, whatever the received spawn data holds.
        /// </summary>
        public PlayerSpawnInfo GetLocalPlayerSpawnInfo()
        {
            return new PlayerSpawnInfo(Vector3.zero, 0);
        }

        /// <summary>
        /// Sets a flag indicating that something went wrong trying to get the farm.
        /// The flag can be observed once all info has been transmitted.
        /// </summary>
        public void SetError()
        {
            this.error = true;
        }

        /// <summary>
        /// Sets the farm, once we have the data from the server: This is used
        /// on clients who try to join a farm.
        /// </summary>
        public void SetFarm(FarmData farm)
        {
            this.farmData = farm;
            // Links the farm back to this header so both refer to each other.
            farm.SetHeader(this);
        }

        public void SetPlayers(PlayerPermissions permissions, List<RemotePlayerSpawnData> players, FarmhandSelection farmhandSelection)
        {
            this.spawnData = players;
            this.permissions = permissions;
            this.farmhandSelection = farmhandSelection;
        }





        /// <summary>
        /// Loads nothing. It passes the stored farm data to the callback with true before
        /// returning, and this is null if SetFarm has not run yet.
        /// </summary>
        public override FarmData LoadFarm(Action<FarmData, bool> onFarmLoaded)
        {
            if (onFarmLoaded != null)
            {
                onFarmLoaded(farmData, true);
            }
            return farmData;
        }
    }
}
