using System;
using UnityEngine;

namespace Lorrevia.Utils {
  /// <summary>
  /// An integer 2D coordinate (tiles, chunks, sizes). Equal coordinates are equal keys.
  /// Converts implicitly to Vector2, so mixing it with floats or vectors gives a Vector2.
  /// </summary>
  [Serializable]
  public struct Int2 : IEquatable<Int2> {
    public int x;
    public int y;

    public static readonly Int2 Zero = new Int2(0, 0);
    public static readonly Int2 One = new Int2(1, 1);
    public static readonly Int2 Up = new Int2(0, 1);
    public static readonly Int2 Down = new Int2(0, -1);
    public static readonly Int2 Left = new Int2(-1, 0);
    public static readonly Int2 Right = new Int2(1, 0);

    public Int2(int x, int y) {
      this.x = x;
      this.y = y;
    }

    /// <summary>|x| + |y|: 1 for a side neighbour, 2 for a diagonal one.</summary>
    public int SumAbsCoords {
      get { return Math.Abs(x) + Math.Abs(y); }
    }

    public Vector2 ToVector2() {
      return new Vector2(x, y);
    }

    /// <summary>Turns value clockwise by 90 degrees per step: Up, Right, Down, Left, Up...</summary>
    public static Int2 RotateCW(Int2 value, int steps) {
      // The double modulo keeps negative steps in 0..3: steps -1 gives ((-1 % 4) + 4) % 4 = 3, a
      // quarter turn counterclockwise.
      switch (((steps % 4) + 4) % 4) {
        // Up (0, 1) becomes (1, 0), which is Right.
        case 1: return new Int2(value.y, -value.x);
        case 2: return new Int2(-value.x, -value.y);
        case 3: return new Int2(-value.y, value.x);
        default: return value;
      }
    }

    public static Int2 Min(Int2 a, Int2 b) {
      return new Int2(Math.Min(a.x, b.x), Math.Min(a.y, b.y));
    }

    public static Int2 Max(Int2 a, Int2 b) {
      return new Int2(Math.Max(a.x, b.x), Math.Max(a.y, b.y));
    }

    public static Int2 operator +(Int2 a, Int2 b) { return new Int2(a.x + b.x, a.y + b.y); }
    public static Int2 operator -(Int2 a, Int2 b) { return new Int2(a.x - b.x, a.y - b.y); }
    public static Int2 operator -(Int2 a) { return new Int2(-a.x, -a.y); }
    public static Int2 operator *(Int2 a, Int2 b) { return new Int2(a.x * b.x, a.y * b.y); }
    public static Int2 operator *(Int2 a, int d) { return new Int2(a.x * d, a.y * d); }
    /// <summary>
    /// Scaling by a float gives an unrounded Vector2, not an Int2.
    /// </summary>
    public static Vector2 operator *(Int2 a, float d) { return new Vector2(a.x * d, a.y * d); }
    /// <summary>
    /// Division truncates toward zero on each axis: (-3, 7) / (2, 2) = (-1, 3). A zero component of
    /// b throws DivideByZeroException.
    /// </summary>
    public static Int2 operator /(Int2 a, Int2 b) { return new Int2(a.x / b.x, a.y / b.y); }
    public static bool operator ==(Int2 a, Int2 b) { return a.x == b.x && a.y == b.y; }
    public static bool operator !=(Int2 a, Int2 b) { return a.x != b.x || a.y != b.y; }

    public static implicit operator Vector2(Int2 value) {
      return new Vector2(value.x, value.y);
    }

    public bool Equals(Int2 other) {
      return x == other.x && y == other.y;
    }

    public override bool Equals(object obj) {
      return obj is Int2 && Equals((Int2)obj);
    }

    public override int GetHashCode() {
      // Equal coordinates give equal hashes, as required for keys. Products that overflow wrap
      // around under C#'s default unchecked arithmetic.
      return (x * 73856093) ^ (y * 19349663);
    }

    public override string ToString() {
      return GameMath.Int2ToString(this);
    }
  }
}
