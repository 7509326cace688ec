using System.Xml.Linq;
using UnityEngine;

namespace Lorrevia.Utils {
  /// <summary>
  /// The XML twin of JsonHelper: attribute getters that fall back to a default, and setters that
  /// write through GameMath's invariant text forms (a setter replaces an attribute already there).
  /// </summary>
  public static class XDocHelper {
    /// <summary>
    /// A null element or a missing attribute gives defaultValue. An attribute that is present but
    /// empty gives the empty string, not the default.
    /// </summary>
    public static string GetAttribute(this XElement xe, string strAttr, string defaultValue = "") {
      if (xe != null) {
        var attribute = xe.Attribute(strAttr);

        if (attribute != null) {
          return attribute.Value;
        }
      }

      return defaultValue;
    }

    public static int ParseIntAttribute(this XElement xe, string strAttr, int defaultValue = 0) {
      // A missing attribute is passed to the parser as null, not as the empty-string default of
      // GetAttribute.
      return GameMath.FastParseInt(GetAttribute(xe, strAttr, null), defaultValue);
    }

    public static uint ParseUIntAttribute(this XElement xe, string strAttr, uint defaultValue = 0U) {
      return GameMath.FastParseUInt(GetAttribute(xe, strAttr, null), defaultValue);
    }

    public static long ParseLongAttribute(this XElement xe, string strAttr, long defaultValue = 0L) {
      return GameMath.FastParseLong(GetAttribute(xe, strAttr, null), defaultValue);
    }

    public static float ParseFloatAttribute(this XElement xe, string strAttr, float defaultValue = 0f) {
      return GameMath.ParseFloat(GetAttribute(xe, strAttr, null), defaultValue);
    }

    public static T ParseEnumAttribute<T>(this XElement xe, string strAttr, T defaultValue = default(T)) where T : struct {
      return GameMath.ParseEnum(GetAttribute(xe, strAttr, null), defaultValue);
    }

    /// <summary>Reads what SetVector3Attribute writes: "x,y,z".</summary>
    public static Vector3 ParseVector3Attribute(this XElement xe, string strAttr, Vector3 defaultValue = default(Vector3)) {
      string value = GetAttribute(xe, strAttr, null);
      // A missing attribute, or any count of parts other than three (such as "1,2"), gives the
      // whole default. A part that does not parse falls back only on its own axis: "1,x,3" gives
      // (1, default.y, 3).
      string[] parts = value == null ? null : value.Split(',');
      if (parts == null || parts.Length != 3) {
        return defaultValue;
      }
      return new Vector3(
        GameMath.ParseFloat(parts[0], defaultValue.x),
        GameMath.ParseFloat(parts[1], defaultValue.y),
        GameMath.ParseFloat(parts[2], defaultValue.z));
    }

    /// <summary>
    /// Unlike the getters, these setters throw on a null element. A null value removes the
    /// attribute instead of writing it.
    /// </summary>
    public static void SetAttribute(this XElement xe, string strAttr, string value) {
      xe.SetAttributeValue(strAttr, value);
    }

    public static void SetIntAttribute(this XElement xe, string strAttr, int value) {
      xe.SetAttributeValue(strAttr, GameMath.IntToString(value));
    }

    public static void SetUIntAttribute(this XElement xe, string strAttr, uint value) {
      xe.SetAttributeValue(strAttr, GameMath.UIntToString(value));
    }

    public static void SetLongAttribute(this XElement xe, string strAttr, long value) {
      // Invariant culture keeps the text free of the machine's number format, like the GameMath
      // writers used by the other setters.
      xe.SetAttributeValue(strAttr, value.ToString(System.Globalization.CultureInfo.InvariantCulture));
    }

    public static void SetFloatAttribute(this XElement xe, string strAttr, float value) {
      xe.SetAttributeValue(strAttr, GameMath.FloatToString(value));
    }

    public static void SetEnumAttribute<T>(this XElement xe, string strAttr, T value) where T : struct {
      // Writes the enum's name; a value with no defined name is written as its number.
      xe.SetAttributeValue(strAttr, value.ToString());
    }

    public static void SetVector3Attribute(this XElement xe, string strAttr, Vector3 value) {
      // ParseVector3Attribute splits on commas, so no component's text may contain one.
      xe.SetAttributeValue(strAttr,
        GameMath.FloatToString(value.x) + "," + GameMath.FloatToString(value.y) + "," + GameMath.FloatToString(value.z));
    }
  }
}
