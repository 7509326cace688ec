/*
 * Three bounded counters (float with a float maximum, float with an int maximum, int with an int
 * maximum) keep a value at or below a non-negative maximum, and at or above zero while ClampMin is
 * true. Every write goes through the Value setter, which clamps and then raises events. Setting
 * MaxValue writes the current value again, so it is clamped to the new limit. The classes differ
 * in which events fire on every write and which fire only on a change.
 */
using System;
using UnityEngine;

namespace Lorrevia.Utils {
  public class LimitedFloat : IEquatable<LimitedFloat> {
    private float maxValue;
    private float value;

    public event Action<float> OnValueChange;
    public event Action<float> OnMaxValueChange;
    public event Action<float> OnMaxOut;
    public event Action<float> OnEmpty;
    public event Action<float> OnProgressChange;
    public bool ClampMin = true;

    /// <summary>
    /// The maximum is set first, so the value is clamped against it.
    /// </summary>
    public LimitedFloat(int value, int maxValue) {
      MaxValue = maxValue;
      Value = value;
    }

    public LimitedFloat(int maxValue) {
      Value = MaxValue = maxValue;
    }

    public LimitedFloat(float maxValue) {
      Value = MaxValue = maxValue;
    }

    public float MaxValue {
      get {
        return maxValue;
      }
      set {
        // A negative maximum is stored as its absolute value (-5 becomes 5); the value is then
        // written again so it is clamped, and its events fire before OnMaxValueChange.
        maxValue = Math.Abs(value);
        Value = this.value;
        if (OnMaxValueChange != null)
          OnMaxValueChange(MaxValue);
      }
    }

    public float Value {
      get {
        return value;
      }
      set {
        var oldValue = this.value;

        // With ClampMin off only the upper bound applies, so negative values are kept.
        if (ClampMin) {
          this.value = GameMath.Clamp(0, maxValue, value);
        } else {
          this.value = Math.Min(maxValue, value);
        }

        // OnValueChange, OnMaxOut and OnProgressChange fire on every write, even without a change;
        // OnEmpty fires only when the value falls from above zero to zero or below.
        if (OnValueChange != null) {
          OnValueChange(this.value);
        }

        if (IsMaxedOut && OnMaxOut != null) {
          OnMaxOut(this.value);
        }

        if (this.value <= 0f && oldValue > 0f && OnEmpty != null) {
          OnEmpty(this.value);
        }

        if (OnProgressChange != null) {
          OnProgressChange(Progress);
        }
      }
    }

    public float Progress {
      get {
        return value / maxValue;
      }
      // Scaled by the maximum and clamped by Value: a maximum of 40 and progress 0.25 give 10.
      set {
        Value = value * maxValue;
      }
    }

    public bool IsMaxedOut {
      get {
        return value >= maxValue;
      }
    }

    public bool IsEmpty {
      get {
        return value <= 0f;
      }
    }

    public void Reset() {
      Value = 0;
    }

    public void MaxOut() {
      Value = MaxValue;
    }

    /// <summary>
    /// Compares current values only; maxima are ignored.
    /// </summary>
    public bool Equals(LimitedFloat other) {
      return value == other.value;
    }

    public static implicit operator float(LimitedFloat value) {
      return value.Value;
    }
  }

  public class LimitedFloatMaxInt : IEquatable<LimitedFloatMaxInt> {
    private int maxValue;
    private float value;

    public event Action<float> OnValueChange;
    public event Action<float> OnMaxValueChange;
    public event Action<float> OnMaxOut;
    public event Action<float> OnEmpty;
    public event Action<float> OnProgressChange;
    public bool ClampMin = true;

    public LimitedFloatMaxInt(int value, int maxValue) {
      // The field is set directly, then the MaxValue setter clamps it: 15 with a maximum of 10
      // ends at 10.
      this.value = value;
      MaxValue = maxValue;
    }

    public LimitedFloatMaxInt(int maxValue) {
      this.value = maxValue;
      MaxValue = maxValue;
    }

    public int MaxValue {
      get {
        return maxValue;
      }
      set {
        maxValue = Math.Abs(value);
        // Unlike LimitedFloat, OnMaxValueChange fires before the value is clamped to the new
        // maximum.
        if (OnMaxValueChange != null)
          OnMaxValueChange(maxValue);
        Value = this.value;
      }
    }

    public float RemainingValue {
      get {
        // Exceeds MaxValue when ClampMin is off and the value is negative.
        return MaxValue - Value;
      }
    }

    public float Value {
      get {
        return value;
      }
      set {
        if (ClampMin) {
          this.value = GameMath.Clamp(0, maxValue, value);
        } else {
          this.value = Math.Min(maxValue, value);
        }

        if (OnValueChange != null) {
          OnValueChange(this.value);
        }

        if (OnProgressChange != null) {
          OnProgressChange(Progress);
        }

        if (IsMaxedOut && OnMaxOut != null) {
          OnMaxOut(this.value);
        }

        // Fires on every write that leaves the value at or below zero, not just on the transition.
        if (this.value <= 0f && OnEmpty != null) {
          OnEmpty(this.value);
        }
      }
    }

    public float Progress {
      get {
        // MaxValue is never negative, so this only catches zero and avoids dividing by it.
        if (maxValue <= 0)
          return 0f;

        // A negative value kept with ClampMin off reads as progress 0.
        return GameMath.Clamp(0f, maxValue, value) / maxValue;
      }
      set {
        Value = maxValue * Mathf.Clamp01(value);
      }
    }

    public bool IsEmpty {
      get {
        return value <= 0f;
      }
    }

    public bool IsMaxedOut {
      get {
        return value >= maxValue;
      }
    }

    public void Reset() {
      Value = 0;
    }

    public void MaxOut() {
      Value = MaxValue;
    }

    public bool Equals(LimitedFloatMaxInt other) {
      return value == other.value;
    }

    public static implicit operator float(LimitedFloatMaxInt value) {
      return value.Value;
    }
  }

  public class LimitedInt : IEquatable<LimitedInt> {
    private int maxValue;
    private int value;

    public event Action<int> OnValueChange;
    public event Action<int> OnMaxChange;
    public event Action<int, int> OnMaxOut;
    public event Action<int> OnEmpty;
    public event Action<float> OnProgressChange;
    public bool ClampMin = true;

    public LimitedInt(int value, int maxValue) {
      MaxValue = maxValue;
      Value = value;
    }

    public LimitedInt(int maxValue) {
      this.value = MaxValue = maxValue;
    }

    public int MaxValue {
      get {
        return maxValue;
      }
      set {
        // OnProgressChange is raised here too, so one change of maximum can fire it twice.
        maxValue = Math.Abs(value);
        Value = this.value;
        if (OnMaxChange != null)
          OnMaxChange(maxValue);
        if (OnProgressChange != null)
          OnProgressChange(Progress);
      }
    }

    public int RemainingValue {
      get {
        return MaxValue - Value;
      }
    }

    public int Value {
      get {
        return value;
      }
      set {
        var oldValue = this.value;
        if (ClampMin) {
          this.value = GameMath.Clamp(0, maxValue, value);
        } else {
          this.value = Math.Min(maxValue, value);
        }

        // Value and progress events need a real change; OnMaxOut and OnEmpty fire on every write
        // that ends full or empty.
        if (this.value != oldValue) {
          if (OnValueChange != null) {
            OnValueChange(Value);
          }

          if (OnProgressChange != null) {
            OnProgressChange(Progress);
          }
        }

        if (IsMaxedOut && OnMaxOut != null) {
          // Here value is the requested amount, so the second argument is the negated overflow: a
          // maximum of 10 and a write of 13 give OnMaxOut(10, -3).
          OnMaxOut(Value, maxValue - value);
        }

        if (this.value <= 0 && OnEmpty != null) {
          OnEmpty(Value);
        }


      }
    }

    public float Progress {
      get {
        return (float)value / (float)maxValue;
      }
      set {
        // Rounded to the nearest integer: a maximum of 10 and progress 0.33 give 3.3, which is
        // stored as 3.
        Value = Mathf.RoundToInt(value * maxValue);
      }
    }

    public bool IsMaxedOut {
      get {
        return value >= maxValue;
      }
    }

    public void Reset() {
      Value = 0;
    }

    public void MaxOut() {
      Value = MaxValue;
    }

    public bool Equals(LimitedInt other) {
      return value == other.value;
    }

    public static implicit operator int(LimitedInt value) {
      return value.Value;
    }
  }
}
