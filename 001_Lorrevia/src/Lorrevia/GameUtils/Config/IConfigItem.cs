/*
 * Named config entry that reads and writes XML, resets to defaults and applies itself.
 */
using System.Xml.Linq;

namespace Lorrevia.GameUtils.Config
{
	public interface IConfigItem
	{
		string Name { get; }

		void FromXml(XElement xe);
		void ToXml(XElement xe);

		void SetDefaults();
		void Apply();
	}
}
