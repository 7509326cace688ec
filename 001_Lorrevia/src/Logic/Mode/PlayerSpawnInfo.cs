/*
 * Records where a player stands, which way they face and how much fuel they have, plus an optional
 * gesture and an optional house, so the player can be placed again. The snapshot comes from a live
 * PlayerScript, from explicit values, or from Read or FromXml, which fill the fields after the
 * empty constructor. Optional data is stored in nullable fields, and the getters return default
 * values when a field is unset, so callers check the matching Has or Is property first. Write and
 * Read share a flag-prefixed binary layout. The XML form keeps only position, rotation and fuel.
 */
using System.Xml.Linq;
using Lorrevia.Utils;
using UnityEngine;
using UnityEngine.Networking;

namespace Logic.Mode
{
    /// <summary>
    /// Contains information about where a player is supposed to spawn.
    /// </summary>
    public partial class PlayerSpawnInfo
    {
        private Vector3 position;
        private float rotation;
        private uint fuel;

        /// <summary>
        /// A null house id means the player is outside any house; IsInHouse and HouseId both read
        /// this field.
        /// </summary>
        private uint? houseId;
        private GestureIndex? gestureIndex;
        private uint? decorationGestureId;
        /// <summary>
        /// Meaningful only while decorationGestureId has a value.
        /// </summary>
        private int decorationGestureSlot;


        public PlayerSpawnInfo(Vector3 startPosition, float startRotation)
        {
            this.position = startPosition;
            this.rotation = startRotation;
            this.fuel = 0;
            this.gestureIndex = null;
            this.decorationGestureId = null;
            this.houseId = null;
        }
        /// <summary>
        /// Takes a snapshot of a live player. Without a transform the position and rotation fall
        /// back to zero; otherwise the rotation comes from the transform's forward vector through
        /// GameMath._XZ and GameMath.VectorAngle.
        /// </summary>
        public PlayerSpawnInfo(PlayerScript player)
        {
            if (player.transform != null)
            {
                this.position = player.transform.position;
                this.rotation = GameMath.VectorAngle(GameMath._XZ(player.transform.forward));
            }
            else
            {
                this.position = Vector3.zero;
                this.rotation = 0;
            }
            this.fuel = player.Fuel;
            // Gesture data is kept only in the four gesture states. A decoration being gestured
            // takes priority, so at most one of the two gesture fields is set here.
            switch (player.State)
            {
                case PlayerScript.PlayerState.GestureStart:
                case PlayerScript.PlayerState.Gesture:
                case PlayerScript.PlayerState.WorkGestureStart:
                case PlayerScript.PlayerState.WorkGesture:
                    if (player.DecorationBeingGestured != null)
                    {
                        this.decorationGestureId = player.DecorationBeingGestured.Id;
                        this.decorationGestureSlot = player.DecorationGestureSlot;
                    }
                    else
                    {
                        this.gestureIndex = player.GestureIndex;
                    }
                    break;
            }

            if (player.IsInHouse)
            {
                this.houseId = player.House.Id;
            }
            else
            {
                this.houseId = null;
            }
        }

        /// <summary>
        /// Leaves every field at its default: zero position, rotation and fuel, and no gesture,
        /// decoration or house. Read and FromXml fill the fields afterwards.
        /// </summary>
        public PlayerSpawnInfo()
        {
        }

        public Vector3 StartPosition
        {
            get { return this.position; }
        }

        public float StartRotation
        {
            get { return this.rotation; }
        }

        public uint Fuel
        {
            get { return this.fuel; }
        }

        public bool IsInHouse
        {
            get { return this.houseId.HasValue; }
        }

        /// <summary>
        /// Returns 0 when the player is not in a house, so check IsInHouse first.
        /// </summary>
        public uint HouseId
        {
            get { return this.houseId.GetValueOrDefault(); }
        }

        public bool HasGestureIndex
        {
            get { return this.gestureIndex.HasValue; }
        }

        public GestureIndex GestureIndex
        {
            get { return this.gestureIndex.GetValueOrDefault(); }
        }

        public bool HasDecorationGesture
        {
            get { return this.decorationGestureId.HasValue; }
        }

        public uint DecorationGestureId
        {
            get { return this.decorationGestureId.GetValueOrDefault(); }
        }

        public int DecorationGestureSlot
        {
            get { return this.decorationGestureSlot; }
        }


        /// <summary>
        /// Resets only the fuel; the position, rotation, gesture and house are left as they are.
        /// </summary>
        public void Initialize()
        {
            this.fuel = 0;
        }

        public void SetPosition(Vector3 pos, float rot, uint fuel)
        {
            this.position = pos;
            this.rotation = rot;
            this.fuel = fuel;
        }

        /// <summary>
        /// Layout: position, rotation, fuel, a gesture flag, then either the gesture as one byte or
        /// a decoration flag with its id and slot, then a house flag and the optional house id.
        /// When both gesture fields are set, only the gesture index is written. For example, a
        /// player with no gesture, no decoration and no house produces three false flags after the
        /// fuel.
        /// </summary>
        public void Write(NetworkWriter writer)
        {
            writer.Write(this.position);
            writer.Write(this.rotation);
            writer.Write(this.fuel);
            writer.Write(this.gestureIndex.HasValue);
            if (this.gestureIndex.HasValue)
            {
                writer.Write((byte)this.gestureIndex.Value);
            }
            else
            {
                writer.Write(this.decorationGestureId.HasValue);
                if (this.decorationGestureId.HasValue)
                {
                    writer.Write(this.decorationGestureId.Value);
                    // The slot is written as a single byte, so it survives the round trip only
                    // within 0 to 255.
                    writer.Write((byte)this.decorationGestureSlot);
                }
            }

            writer.Write(this.houseId.HasValue);
            if (this.houseId.HasValue)
            {
                writer.Write(this.houseId.Value);
            }
        }

        /// <summary>
        /// Must read the flags in exactly the order Write emits them. The decoration flag is
        /// present only when the gesture flag was false.
        /// </summary>
        public static PlayerSpawnInfo Read(NetworkReader reader)
        {
            PlayerSpawnInfo result = new PlayerSpawnInfo();
            result.position = reader.ReadVector3();
            result.rotation = reader.ReadSingle();
            result.fuel = reader.ReadUInt32();

            bool hasGestureIndex = reader.ReadBoolean();
            if (hasGestureIndex)
            {
                result.gestureIndex = (GestureIndex)reader.ReadByte();
                result.decorationGestureId = null;
            }
            else
            {
                result.gestureIndex = null;

                bool hasDecorationGestureId = reader.ReadBoolean();
                if (hasDecorationGestureId)
                {
                    result.decorationGestureId = reader.ReadUInt32();
                    result.decorationGestureSlot = reader.ReadByte();
                }
                else
                {
                    result.decorationGestureId = null;
                }
            }

            bool hasHouseId = reader.ReadBoolean();
            if (hasHouseId)
            {
                result.houseId = reader.ReadUInt32();
            }
            else
            {
                result.houseId = null;
            }

            return result;
        }

        /// <summary>
        /// Gesture and house data are not stored, so a FromXml round trip returns a player outside
        /// any house with no gesture.
        /// </summary>
        public void ToXml(XElement xe)
        {
            xe.SetVector3Attribute("playerPosition", this.position);
            xe.SetFloatAttribute("playerRotation", this.rotation);
            xe.SetUIntAttribute("playerFuel", this.fuel);
        }

        public static PlayerSpawnInfo FromXml(XElement xe)
        {
            return new PlayerSpawnInfo
            {
                position = xe.ParseVector3Attribute("playerPosition"),
                rotation = xe.ParseFloatAttribute("playerRotation"),
                fuel = xe.ParseUIntAttribute("playerFuel"),
            };
        }
    }
}
