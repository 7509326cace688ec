using System.Xml.Linq;
using Lorrevia.Utils;

namespace Lorrevia.GameUtils.Config
{
	/// <summary>
	/// Builds the typed parameters of the config sections. Each value is the text of its own
	/// element, written in GameMath's invariant forms; unreadable text gives the default.
	/// </summary>
	public static class ConfigParameter
	{
		public static ConfigParameter<bool> CreateBoolParameter(string name, bool defaultValue)
		{
			return new ConfigParameter<bool>(name, defaultValue, new BoolParser());
		}

		public static ConfigParameter<int> CreateIntParameter(string name, int defaultValue)
		{
			return new ConfigParameter<int>(name, defaultValue, new IntParser());
		}

		public static ConfigParameter<float> CreateFloatParameter(string name, float defaultValue)
		{
			return new ConfigParameter<float>(name, defaultValue, new FloatParser());
		}

		public static ConfigParameter<Int2> CreateInt2Parameter(string name, Int2 defaultValue)
		{
			return new ConfigParameter<Int2>(name, defaultValue, new Int2Parser());
		}

		public static ConfigParameter<string> CreateStringParameter(string name, string defaultValue)
		{
			return new ConfigParameter<string>(name, defaultValue, new StringParser());
		}

		class BoolParser : IValueParser<bool>
		{
			public bool Parse(XElement element, bool defaultValue)
			{
				// element.Value joins the text of all descendants, so a parameter element must
				// hold plain text with no child elements.
				return GameMath.ParseBool(element.Value, defaultValue);
			}

			public void ToXml(XElement element, bool value)
			{
				element.Value = GameMath.BoolToString(value);
			}
		}

		class IntParser : IValueParser<int>
		{
			public int Parse(XElement element, int defaultValue)
			{
				return GameMath.ParseInt(element.Value, defaultValue);
			}

			public void ToXml(XElement element, int value)
			{
				element.Value = GameMath.IntToString(value);
			}
		}

		class FloatParser : IValueParser<float>
		{
			public float Parse(XElement element, float defaultValue)
			{
				return GameMath.ParseFloat(element.Value, defaultValue);
			}

			public void ToXml(XElement element, float value)
			{
				element.Value = GameMath.FloatToString(value);
			}
		}

		class Int2Parser : IValueParser<Int2>
		{
			public Int2 Parse(XElement element, Int2 defaultValue)
			{
				// For a round trip, the text must be in the form that Int2ToString writes below.
				return GameMath.FastParseInt2(element.Value, defaultValue);
			}

			public void ToXml(XElement element, Int2 value)
			{
				element.Value = GameMath.Int2ToString(value);
			}
		}

		class StringParser : IValueParser<string>
		{
			public string Parse(XElement element, string defaultValue)
			{
				// defaultValue is never used: an empty element gives the empty string, not the
				// default.
				return element.Value;
			}

			public void ToXml(XElement element, string value)
			{
				// A null value is written as an empty element, which reads back as the empty
				// string, not null.
				element.Value = value ?? string.Empty;
			}
		}
	}
}
