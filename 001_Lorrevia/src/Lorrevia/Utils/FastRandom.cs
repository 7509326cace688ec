using System;
using System.Collections.Generic;

namespace Lorrevia.Utils {
  /// <summary>
  /// A small seeded generator (SplitMix64). CurrentSeed is the whole state: a generator made
  /// with new FastRandom(x.CurrentSeed) makes the same rolls that x makes next, which is how a
  /// farm stores its rolls in a save and replays them after a load.
  /// </summary>
  public class FastRandom {
    protected ulong state;

    public FastRandom() : this(DateTime.UtcNow.Ticks ^ Environment.TickCount64) {
    }

    public FastRandom(long seed) {
      state = (ulong)seed;
    }

    public long CurrentSeed {
      get { return (long)state; }
    }

    private ulong NextULong() {
      state += 0x9E3779B97F4A7C15UL;
      ulong z = state;
      z = (z ^ (z >> 30)) * 0xBF58476D1CE4E5B9UL;
      z = (z ^ (z >> 27)) * 0x94D049BB133111EBUL;
      return z ^ (z >> 31);
    }

    /// <summary>Advances the state by the given number of rolls.</summary>
    public void Randomize(int steps) {
      for (int i = 0; i < steps; i++) {
        NextULong();
      }
    }

    public uint NextUInt() {
      return (uint)(NextULong() >> 32);
    }

    /// <summary>0 to max - 1; 0 when max is 0 or less.</summary>
    public int Next(int max) {
      if (max <= 0) {
        return 0;
      }
      return (int)(((ulong)NextUInt() * (ulong)max) >> 32);
    }

    /// <summary>min to max - 1 (max exclusive); min when the range is empty.</summary>
    public int Next(int min, int max) {
      return min + Next(max - min);
    }

    /// <summary>0 (inclusive) to 1 (exclusive).</summary>
    public float NextFloat() {
      return (NextUInt() >> 8) * (1f / 16777216f);
    }

    public float NextFloat(float max) {
      return NextFloat() * max;
    }

    public float NextFloat(float min, float max) {
      return min + (max - min) * NextFloat();
    }

    public bool NextBool() {
      return (NextUInt() & 0x80000000u) != 0;
    }

    /// <summary>True with the given chance (0 never, 1 always).</summary>
    public bool RollDice(float chance) {
      return NextFloat() < chance;
    }

    /// <summary>Trims the list in place to count randomly chosen items (kept in their order).</summary>
    public void Pick<T>(List<T> list, int count) {
      while (list.Count > count && list.Count > 0) {
        list.RemoveAt(Next(list.Count));
      }
    }

    /// <summary>One random item; default when the list is empty.</summary>
    public T PickOne<T>(IList<T> list) {
      if (list == null || list.Count == 0) {
        return default(T);
      }
      return list[Next(list.Count)];
    }
  }
}
