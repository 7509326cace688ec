/*
 * Extension methods on JObject that read a named property as a string, integer, unsigned, float,
 * bool or Int2 value, falling back to a default when the object or property is absent, and that
 * write bool and Int2 values as strings. Most readers take the property's string form and hand it
 * to GameMath parsers. The int, long and uint readers first use an integer token directly. The
 * setters store the string forms GameMath produces, which the matching readers parse back.
 */
using System;
using System.Collections.Generic;
using Lorrevia.Utils;
using Newtonsoft.Json.Linq;

namespace Lorrevia.Utils {
  public static class JsonHelper {
    // =================================
    // helper methods to encapsulate 
    // and make it easier to get/set attributes
    // =================================
    public static string GetAttribute(this JObject json, string strAttr, string defaultValue = "") {
      if (json != null) {
        var attribute = json.Property(strAttr);

        if (attribute != null) {
          // The explicit cast gives the string form of non-string values as well.
          return (string)attribute.Value;
        }
      }

      return defaultValue;
    }

    public static JValue GetAttributeValue(this JObject json, string strAttr) {
      if (json != null) {
        var attribute = json.Property(strAttr);

        if (attribute != null) {
          // An object or array property yields null, since it is not a JValue.
          return attribute.Value as JValue;
        }
      }

      return null;
    }

    public static int ParseIntAttribute(this JObject json, string strAttr, int defaultValue = 0) {
      var value = GetAttributeValue(json, strAttr);
      if (value == null) {
        return defaultValue;
      }

      // also allow for near-immediate conversion
      if (value.Type == JTokenType.Integer) {
        // An integer token holds a boxed long, which must be unboxed as long before it is narrowed
        // to int.
        return (int)(long)value.Value;
      }

      // Other token types, such as a quoted number like "12", are parsed from their string form,
      // with the default as the fallback.
      return GameMath.FastParseInt((string)value, defaultValue);
    }

    public static ulong ParseULongAttribute(this JObject json, string strAttr, ulong defaultValue = 0UL) {
      // There is no integer shortcut here: numeric and string tokens both pass through their
      // string form.
      string value = GetAttribute(json, strAttr, string.Empty);
      return GameMath.FastParseULong(value, defaultValue);
    }

    public static long ParseLongAttribute(this JObject json, string strAttr, long defaultValue = 0L) {
      var value = GetAttributeValue(json, strAttr);
      if (value == null) {
        return defaultValue;
      }

      // also allow for near-immediate conversion
      if (value.Type == JTokenType.Integer) {
        return (long)value.Value;
      }

      return GameMath.FastParseLong((string)value, defaultValue);
    }

    public static uint ParseUIntAttribute(this JObject json, string strAttr, uint defaultValue = 0U) {
      var value = GetAttributeValue(json, strAttr);
      if (value == null) {
        return defaultValue;
      }

      // also allow for near-immediate conversion
      if (value.Type == JTokenType.Integer) {
        return (uint)(long)value.Value;
      }

      return GameMath.FastParseUInt((string)value, defaultValue);
    }

    public static bool ParseBoolAttribute(this JObject json, string strAttr, bool defaultValue = false) {
      var value = GetAttribute(json, strAttr, string.Empty);
      return GameMath.ParseBool(value, defaultValue);
    }

    public static float ParseFloatAttribute(this JObject json, string strAttr, float defaultValue = 0f) {
      var value = GetAttribute(json, strAttr, string.Empty);
      return GameMath.ParseFloat(value, defaultValue);
    }

    public static Int2 ParseInt2Attribute(this JObject json, string strAttr, Int2 defaultValue) {
      var value = GetAttribute(json, strAttr, string.Empty);
      return GameMath.FastParseInt2(value, defaultValue);
    }

    public static Int2 ParseInt2Attribute(this JObject json, string strAttr) {
      var value = GetAttribute(json, strAttr, string.Empty);
      return GameMath.FastParseInt2(value);
    }

    public static void SetBoolAttribute(this JObject json, string strAttr, bool value) {
      // JObject.Add needs the property to be absent; the stored string is what ParseBoolAttribute
      // reads back.
      json.Add(strAttr, GameMath.BoolToString(value));
    }

    public static void SetInt2Attribute(this JObject json, string attrName, Int2 attrValue) {
      // Stored as a GameMath string, the form that ParseInt2Attribute parses.
      json.Add(attrName, GameMath.Int2ToString(attrValue));
    }

    public static void SetInt2ListAttribute(this JObject json, string attrName, List<Int2> list) {
      json.Add(attrName, GameMath.Int2ListToString(list));
    }

    public static List<Int2> ParseInt2ListAttribute(this JObject json, string strAttr) {
      var value = GetAttribute(json, strAttr, string.Empty);
      return GameMath.ParseInt2List(value);
    }
  }
}
