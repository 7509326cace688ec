using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using UnityEngine;

namespace Lorrevia.Utils {
  /// <summary>
  /// Math, random and text helpers. The To/Parse pairs write and read save and lobby values in
  /// the invariant culture; a Parse of text that does not hold its type gives the default.
  /// Angles are in radians, measured from +x toward +y.
  /// </summary>
  public static class GameMath {
    public enum Direction {
      Up, Down, Left, Right
    }

    /// <summary>The game's shared generator; farms seed their own from its CurrentSeed.</summary>
    public static SharedRandom Random = new SharedRandom();

    /// <summary>The shared generator: Randomize(seed) seeds it, so a screen gets the same rolls each time.</summary>
    public class SharedRandom : FastRandom {
      public new void Randomize(int seed) { state = (ulong)seed; }
    }

    private static readonly CultureInfo Invariant = CultureInfo.InvariantCulture;

    // ----- ranges -----

    /// <summary>True when min &lt;= value &lt;= max.</summary>
    public static bool Between(this int min, int max, int value) {
      return value >= min && value <= max;
    }

    public static bool Between(float min, float max, float value) {
      return value >= min && value <= max;
    }

    public static int Clamp(int min, int max, int value) {
      return value < min ? min : (value > max ? max : value);
    }

    public static float Clamp(float min, float max, float value) {
      return value < min ? min : (value > max ? max : value);
    }

    /// <summary>True when value lies in the rectangle min..max, edges included.</summary>
    public static bool InsideBounds(Int2 min, Int2 max, Int2 value) {
      return Between(min.x, max.x, value.x) && Between(min.y, max.y, value.y);
    }

    // ----- text -----

    public static string IntToString(int value) {
      return value.ToString(Invariant);
    }

    public static string UIntToString(uint value) {
      return value.ToString(Invariant);
    }

    public static string ULongToString(this ulong value) {
      return value.ToString(Invariant);
    }

    public static string FloatToString(float value) {
      return value.ToString("R", Invariant);
    }

    public static string BoolToString(bool value) {
      return value ? "true" : "false";
    }

    /// <summary>"x,y"</summary>
    public static string Int2ToString(Int2 value) {
      return IntToString(value.x) + "," + IntToString(value.y);
    }

    /// <summary>"x,y;x,y;..."</summary>
    public static string Int2ListToString(List<Int2> list) {
      var sb = new StringBuilder();
      if (list != null) {
        foreach (var value in list) {
          if (sb.Length > 0) {
            sb.Append(';');
          }
          sb.Append(Int2ToString(value));
        }
      }
      return sb.ToString();
    }

    public static int ParseInt(string value, int defaultValue = 0) {
      return FastParseInt(value, defaultValue);
    }

    public static ulong ParseULong(this string value, ulong defaultValue = 0UL) {
      return FastParseULong(value, defaultValue);
    }

    public static float ParseFloat(string value, float defaultValue = 0f) {
      float result;
      return float.TryParse(value, NumberStyles.Float, Invariant, out result) ? result : defaultValue;
    }

    /// <summary>Reads "true"/"false" in any case, and "1"/"0".</summary>
    public static bool ParseBool(string value, bool defaultValue = false) {
      if (value != null) {
        value = value.Trim();
        if (value == "1" || string.Equals(value, "true", StringComparison.OrdinalIgnoreCase)) {
          return true;
        }
        if (value == "0" || string.Equals(value, "false", StringComparison.OrdinalIgnoreCase)) {
          return false;
        }
      }
      return defaultValue;
    }

    /// <summary>Reads an enum by name or by number.</summary>
    public static T ParseEnum<T>(string value, T defaultValue) where T : struct {
      T result;
      return !string.IsNullOrEmpty(value) && Enum.TryParse(value.Trim(), true, out result) ? result : defaultValue;
    }

    // Integers are read in the invariant culture, and also in the player's culture, since some
    // saves write numbers with a plain ToString() (e.g. a farm's random seed).
    public static int FastParseInt(string value, int defaultValue) {
      int result;
      return int.TryParse(value, NumberStyles.Integer, Invariant, out result)
        || int.TryParse(value, NumberStyles.Integer, CultureInfo.CurrentCulture, out result) ? result : defaultValue;
    }

    public static uint FastParseUInt(string value, uint defaultValue) {
      uint result;
      return uint.TryParse(value, NumberStyles.Integer, Invariant, out result) ? result : defaultValue;
    }

    public static long FastParseLong(string value, long defaultValue) {
      long result;
      return long.TryParse(value, NumberStyles.Integer, Invariant, out result)
        || long.TryParse(value, NumberStyles.Integer, CultureInfo.CurrentCulture, out result) ? result : defaultValue;
    }

    public static ulong FastParseULong(string value, ulong defaultValue) {
      ulong result;
      return ulong.TryParse(value, NumberStyles.Integer, Invariant, out result) ? result : defaultValue;
    }

    /// <summary>Reads what Int2ToString writes.</summary>
    public static Int2 FastParseInt2(string value, Int2 defaultValue = default(Int2)) {
      Int2 result;
      return TryParseInt2(value, out result) ? result : defaultValue;
    }

    /// <summary>Reads what Int2ListToString writes; entries that do not parse are skipped.</summary>
    public static List<Int2> ParseInt2List(string value) {
      var result = new List<Int2>();
      if (!string.IsNullOrEmpty(value)) {
        foreach (var part in value.Split(';')) {
          Int2 item;
          if (TryParseInt2(part, out item)) {
            result.Add(item);
          }
        }
      }
      return result;
    }

    private static bool TryParseInt2(string value, out Int2 result) {
      result = default(Int2);
      int comma = value == null ? -1 : value.IndexOf(',');
      int x, y;
      if (comma < 0
        || !int.TryParse(value.Substring(0, comma), NumberStyles.Integer, Invariant, out x)
        || !int.TryParse(value.Substring(comma + 1), NumberStyles.Integer, Invariant, out y)) {
        return false;
      }
      result = new Int2(x, y);
      return true;
    }

    // ----- random picks (shared generator) -----

    /// <summary>One random item; default when the list is empty.</summary>
    public static T PickOne<T>(this IList<T> list) {
      return Random.PickOne(list);
    }

    /// <summary>Adds count different items of source (at most all of them) to result.</summary>
    public static void Pick<T>(List<T> source, int count, List<T> result) {
      var candidates = new List<T>(source);
      for (int i = 0; i < count && candidates.Count > 0; i++) {
        int index = Random.Next(candidates.Count);
        result.Add(candidates[index]);
        candidates.RemoveAt(index);
      }
    }

    public static void Shuffle<T>(IList<T> list) {
      for (int i = list.Count - 1; i > 0; i--) {
        int j = Random.Next(i + 1);
        T item = list[i];
        list[i] = list[j];
        list[j] = item;
      }
    }

    public static float RandomAngle() {
      return Random.NextFloat() * Mathf.PI * 2f;
    }

    /// <summary>A point spread evenly over the unit circle.</summary>
    public static Vector2 RandomPointInCircle() {
      return VectorFromAngle(RandomAngle(), Mathf.Sqrt(Random.NextFloat()));
    }

    /// <summary>Each coordinate between min and max.</summary>
    public static Vector2 RandomVector2(float min, float max) {
      return new Vector2(Random.NextFloat(min, max), Random.NextFloat(min, max));
    }

    // ----- vectors -----

    public static float VectorAngle(Vector2 vector) {
      return Mathf.Atan2(vector.y, vector.x);
    }

    public static float VectorAngle(ref Vector2 vector) {
      return Mathf.Atan2(vector.y, vector.x);
    }

    public static Vector2 VectorFromAngle(float angle, float length = 1f) {
      return new Vector2((float)Math.Cos(angle) * length, (float)Math.Sin(angle) * length);
    }

    /// <summary>Turns the vector counter-clockwise by angle.</summary>
    public static Vector2 RotateVector(Vector2 vector, float angle) {
      float cos = (float)Math.Cos(angle);
      float sin = (float)Math.Sin(angle);
      return new Vector2(vector.x * cos - vector.y * sin, vector.x * sin + vector.y * cos);
    }

    /// <summary>The nearest of the four directions: 0 is Right, a quarter turn is Up.</summary>
    public static Direction AngleTo4Direction(float angle) {
      int quarter = (int)Math.Round(angle / (Mathf.PI * 0.5f));
      switch (((quarter % 4) + 4) % 4) {
        case 0: return Direction.Right;
        case 1: return Direction.Up;
        case 2: return Direction.Left;
        default: return Direction.Down;
      }
    }

    public static Vector3 VectorAbs(Vector3 vector) {
      return new Vector3(Math.Abs(vector.x), Math.Abs(vector.y), Math.Abs(vector.z));
    }

    /// <summary>The ground-plane part of a world vector: (x, z).</summary>
    public static Vector2 _XZ(this Vector3 vector) {
      return new Vector2(vector.x, vector.z);
    }

    /// <summary>A ground-plane vector placed in the world: (x, 0, y).</summary>
    public static Vector3 _X0Y(this Vector2 vector) {
      return new Vector3(vector.x, 0f, vector.y);
    }

    public static Vector3 X0Y(this Vector2 vector) {
      return _X0Y(vector);
    }

    public static Vector3 _X0Z(this Vector3 vector) {
      return new Vector3(vector.x, 0f, vector.z);
    }

    public static Vector3 ToVector3XZ(this Vector2 vector, float y = 0f) {
      return new Vector3(vector.x, y, vector.y);
    }

    // ----- StringBuilder -----

    /// <summary>
    /// Appends an integer in the invariant culture. SignedNumber and ShowPlusSign put '+' before
    /// a positive number, LeadingSpace puts a space before it.
    /// </summary>
    public static StringBuilder AppendNumber(this StringBuilder sb, long value, AppendNumberOptions options = AppendNumberOptions.None) {
      return AppendNumber(sb, value, 0, options);
    }

    /// <summary>As above, with zeros in front up to digits digits (e.g. the 01 of "1h 01m").</summary>
    public static StringBuilder AppendNumber(this StringBuilder sb, long value, int digits, AppendNumberOptions options) {
      AppendPrefix(sb, value > 0, options);
      string text = value.ToString(Invariant);
      if (value < 0) {
        sb.Append('-');
        text = text.Substring(1);
      }
      for (int i = text.Length; i < digits; i++) {
        sb.Append('0');
      }
      return sb.Append(text);
    }

    /// <summary>Appends a number with exactly decimals decimal places, invariant culture.</summary>
    public static StringBuilder AppendNumber(this StringBuilder sb, float value, int decimals, AppendNumberOptions options = AppendNumberOptions.None) {
      AppendPrefix(sb, value > 0f, options);
      return sb.Append(value.ToString("F" + Math.Max(0, decimals), Invariant));
    }

    private static void AppendPrefix(StringBuilder sb, bool positive, AppendNumberOptions options) {
      if (options == AppendNumberOptions.LeadingSpace) {
        sb.Append(' ');
      }
      if (positive && (options == AppendNumberOptions.SignedNumber || options == AppendNumberOptions.ShowPlusSign)) {
        sb.Append('+');
      }
    }
  }
}
