/*
 * Reads a T from an XML element with a fallback value, and writes a T back.
 */
using System.Xml.Linq;

namespace Lorrevia.GameUtils.Config
{
	public interface IValueParser<T>
	{
		T Parse(XElement element, T defaultValue);

		void ToXml(XElement element, T value);
	}
}
