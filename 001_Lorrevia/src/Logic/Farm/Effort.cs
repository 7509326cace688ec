/*
 * Tracks effort points tied to an experience level: Earn adds points up to GameGlobals.MaxEffort
 * for the current level, and Spend removes them, stopping at zero. The value is saved as one
 * unsigned integer in JSON and XML under "Value" and in binary and network streams. The static
 * From methods rebuild it bound to a given Experience.
 */
using Lorrevia.Utils;
using Newtonsoft.Json.Linq;
using System;
using System.IO;
using UnityEngine;
using UnityEngine.Networking;

namespace Logic.Farm
{
    public class Effort
    {
        public const string JSON_VALUE = "Value";

        /// <summary>
        /// Read at each Earn and MaxedOut call, so the cap follows the current level.
        /// </summary>
        private Experience experience;
        private uint effort;

        public Effort(Experience experience)
        {
            effort = 0;
            this.experience = experience;
        }



        public uint Value { get { return effort; } }

        public bool MaxedOut
        { get { return effort >= GameGlobals.MaxEffort(experience.Level); } }

        public void Earn(uint effortIncrease = 1)
        {
            // Example: a cap of 10 with effort 9 and Earn(3) gives 10.
            effort = Math.Min(effort + effortIncrease, GameGlobals.MaxEffort(experience.Level));
        }

        public void Spend(uint effortDecrease = 1)
        {
            // Spending at least the amount held gives 0, for example effort 3 and Spend(5).
            if (effortDecrease >= effort)
            {
                effort = 0;
            }
            else
            {
                effort -= effortDecrease;
            }
        }

        public JObject ToJson()
        {
            JObject json = new JObject();
            json.Add(JSON_VALUE, effort);

            return json;
        }

        public void ToBinary(BinaryWriter writer)
        {
            writer.Write(effort);
        }

        public void ToBinary(NetworkWriter writer)
        {
            writer.Write(effort);
        }

        public static Effort FromJson(JObject json, Experience experience)
        {
            // Loaded values are set directly and are not clamped to the cap.
            return new Effort(experience) { effort = JsonHelper.ParseUIntAttribute(json, JSON_VALUE, 0) };
        }

        public static Effort FromBinary(BinaryReader reader, Experience experience)
        {
            return new Effort(experience) { effort = reader.ReadUInt32() };
        }

        public static Effort FromBinary(NetworkReader reader, Experience experience)
        {
            return new Effort(experience) { effort = reader.ReadUInt32() };
        }


        public void ToXml(System.Xml.Linq.XElement xe)
        {
            xe.SetUIntAttribute(JSON_VALUE, effort);
        }


        public static Effort FromXml(System.Xml.Linq.XElement xe, Experience experience)
        {
            return new Effort(experience) { effort = xe.ParseUIntAttribute(JSON_VALUE) };
        }
    }
}
