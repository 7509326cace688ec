/*
 * Holds a float with a base value and a buff list, and caches the buffed result. Any change to the
 * base or the list recomputes the cache by applying buffs in ascending BuffTypes order. Value and
 * the implicit float conversion both read that cache.
 */
using System;
using System.Collections.Generic;

namespace Lorrevia.Logic.Buffs {

    public class BuffedFloat {

        private float value;
        private List<BuffFloat> buffs = new List<BuffFloat>(4);
        /// <summary>
        /// Written only by UpdateFinalValue, so editing a BuffFloat already in the list needs a
        /// manual UpdateFinalValue call.
        /// </summary>
        private float finalValue;

        public BuffedFloat(float value) {
            this.value = value;
            UpdateFinalValue();
        }

        public float BaseValue {
            get { return value; }
        }

        public float Value {
            get { return finalValue; }
        }

        public void IncValue(float value) {
            this.value += value;
            UpdateFinalValue();
        }

        /// <summary>
        /// Scales the base, not the result: base 10 with Additive 5 becomes base 20, giving 25.
        /// </summary>
        public void MulValue(float value) {
            this.value *= value;
            UpdateFinalValue();
        }

        public void SetValue(float value) {
            this.value = value;
            UpdateFinalValue();
        }

        public void AddBuff(BuffFloat buff) {
            buffs.Add(buff);
            // Sorted on every add so buffs apply in type order; removal keeps the order, so it
            // needs no sort.
            buffs.Sort(CompareBuffs);
            UpdateFinalValue();
        }

        public bool HasBuff(BuffFloat buff) {
            return buffs.Contains(buff);
        }

        public void RemoveBuff(BuffFloat buff) {
            // Removes the first entry that is this same instance, as BuffFloat keeps default
            // equality; an absent buff just recomputes.
            buffs.Remove(buff);
            UpdateFinalValue();
        }

        private int CompareBuffs(BuffFloat bf1, BuffFloat bf2) {
            return ((int) bf1.BuffType).CompareTo((int) bf2.BuffType);
        }

        /// <summary>
        /// Example with base 10, Additive 5 and Multiplicative 2: 10 + 5 = 15, then 15 * 2 = 30, if
        /// Additive sorts before Multiplicative. A SetValue buff replaces everything applied before it.
        /// </summary>
        public void UpdateFinalValue() {
            finalValue = value;
            int count = buffs.Count;
            for(int i = 0; i < count; i++) {

                BuffFloat buffFloat = buffs[i];

                if(buffFloat.BuffType == BuffTypes.SetValue) {
                    finalValue = buffFloat.Value;
                } else if(buffFloat.BuffType == BuffTypes.Additive) {
                    finalValue += buffFloat.Value;
                } else if(buffFloat.BuffType == BuffTypes.Multiplicative) {
                    finalValue *= buffFloat.Value;
                }
            }
        }

        #region Equal

        public bool Equals(BuffedFloat other) {
            // Compares final values only, so base 10 with Additive 5 equals base 15 with no buffs.
            return Value == other.Value;
        }

        #endregion

        #region Convertion

        /// <summary>
        /// Implicitly returns finalvalue instead of buffedfloat class
        /// </summary>
        public static implicit operator float(BuffedFloat value) {
            return value.Value;
        }

        #endregion
    }
}
