/*
 * Holds one typed setting with its default, and writes or reads it as a child element named after
 * the setting, leaving the value conversion to an IValueParser.
 */
using System.Xml.Linq;

namespace Lorrevia.GameUtils.Config
{
    public class ConfigParameter<T> : IConfigItem
    {
        T value;
        T defaultValue;
        IValueParser<T> parser;

        string name;

        public ConfigParameter(string name, T defaultValue, IValueParser<T> parser)
        {
            this.defaultValue = defaultValue;
            this.value = defaultValue;
            this.name = name;
            this.parser = parser;
        }

        public string Name { get { return name; } }
        public T Value { get { return value; } set { this.value = value; } }

        /// <summary>
        /// Parameters have no side effects; sections act on their values in their own Apply.
        /// </summary>
        public void Apply()
        {
            //nothing
        }

        public void SetDefaults()
        {
            value = defaultValue;
        }

        public void ToXml(XElement parent)
        {
            XElement section = new XElement(name);
            parser.ToXml(section, this.value);

            parent.Add(section);
        }

        public void FromXml(XElement parent)
        {
            XElement section = parent.Element(name);
            // A missing element keeps the current value, which after Load's SetDefaults is the
            // default.
            if (section != null)
            {
                this.value = parser.Parse(section, defaultValue);
            }
        }
    }

}
