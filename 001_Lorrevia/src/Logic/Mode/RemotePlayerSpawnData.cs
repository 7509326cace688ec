/*
 * Captures everything a client needs to place another player: avatar, slot, owner flag,
 * permissions, experience, effort and spawn position. It is built from a live PlayerScript or from
 * explicit values, and travels through Write and Read. CreateSelection then turns the received
 * data into a NetworkPlayerSelection.
 */
using Logic.Farm;
using Lorrevia.Utils;
using UnityEngine.Networking;

namespace Logic.Mode
{
    /// <summary>
    /// Sent from server to client when a new player connected, and
    /// the client is supposed to put that new player into the scene. 
    /// </summary>
    public class RemotePlayerSpawnData
    {
        private PlayerAvatar avatar;
        private byte slot;
        private PlayerPermissions permissions;
        private PlayerSpawnInfo playerSpawnInfo;

        private Experience experience;
        private bool isFarmOwner;
        private Effort effort;


        /// <summary>
        /// Copies references from the player and takes a PlayerSpawnInfo snapshot of its current
        /// transform, fuel, gesture and house.
        /// </summary>
        public RemotePlayerSpawnData(PlayerScript player)
        {
            this.avatar = player.Avatar;
            this.slot = player.PlayerSlot;
            this.isFarmOwner = player.IsFarmOwner;

            this.experience = player.Experience;
            this.effort = player.Effort;
            this.playerSpawnInfo = new PlayerSpawnInfo(player);
            this.permissions = player.Permissions;
        }

        /// <summary>
        /// Starts with PlayerPermissions.None; the Permissions setter can assign other permissions
        /// before the data is written.
        /// </summary>
        public RemotePlayerSpawnData(PlayerAvatar avatar, bool isFarmOwner, byte slot, Experience experience, Effort effort, PlayerSpawnInfo spawnInfo)
        {
            this.avatar = avatar;
            this.slot = slot;
            this.isFarmOwner = isFarmOwner;
            this.playerSpawnInfo = spawnInfo;

            this.experience = experience;
            this.effort = effort;
            this.permissions = PlayerPermissions.None;
        }

        private RemotePlayerSpawnData()
        {
        }

        public PlayerAvatar Avatar
        {
            get { return this.avatar; }
        }

        public byte Slot
        {
            get { return this.slot; }
        }

        public PlayerPermissions Permissions
        {
            get { return this.permissions; }
            set { this.permissions = value; }
        }


        /// <summary>
        /// The resulting selection resolves its gamer from the slot, so a player must already be
        /// registered for this slot on the network manager.
        /// </summary>
        public NetworkPlayerSelection CreateSelection()
        {
            return new NetworkPlayerSelection(this.slot, this.isFarmOwner, this.avatar, this.experience, this.effort, this.permissions, this.playerSpawnInfo);
        }

        /// <summary>
        /// Field order here must match Read exactly. The permissions are narrowed to one byte, and
        /// the spawn info comes last with its own variable-length layout.
        /// </summary>
        public void Write(NetworkWriter writer)
        {
            writer.Write(this.slot);
            this.avatar.Write(writer);
            writer.Write(this.isFarmOwner);
            writer.Write((byte)this.permissions);

            this.experience.ToBinary(writer);
            this.effort.ToBinary(writer);

            this.playerSpawnInfo.Write(writer);
        }

        public static RemotePlayerSpawnData Read(NetworkReader reader)
        {
            RemotePlayerSpawnData result = new RemotePlayerSpawnData();
            result.slot = reader.ReadByte();
            result.avatar = PlayerAvatar.Read(reader);
            result.isFarmOwner = reader.ReadBoolean();
            result.permissions = (PlayerPermissions)reader.ReadByte();

            // Experience is read before Effort because Effort.FromBinary takes the experience just
            // read.
            result.experience = Experience.FromBinary(reader, GameGlobals.PlayerExperienceFunction, 100);
            result.effort = Effort.FromBinary(reader, result.experience);

            result.playerSpawnInfo = PlayerSpawnInfo.Read(reader);

            return result;
        }
    }
}
