using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using UnityEngine;

namespace Lorrevia.Game
{
	/// <summary>
	/// The platform's definitions of awards, stats and DLC: the text resource "PlatformConfig",
	/// &lt;Platform&gt;&lt;Awards&gt;&lt;Award .../&gt;&lt;/Awards&gt;&lt;Stats&gt;...&lt;/Stats&gt;&lt;DLCs&gt;...&lt;/DLCs&gt;&lt;/Platform&gt;.
	/// </summary>
	internal static class PlatformConfig
	{
		public const string ResourcePath = "PlatformConfig";

		/// <summary>
		/// The elements named element in section; none when the resource or the section is missing.
		/// </summary>
		public static IEnumerable<XElement> Elements(string section, string element)
		{
			TextAsset asset = Resources.Load<TextAsset>(ResourcePath);
			if (asset == null)
			{
				Debug.LogWarning("Platform config not found: " + ResourcePath);
				return Enumerable.Empty<XElement>();
			}
			XElement root = XDocument.Parse(asset.text).Root;
			XElement sectionElement = root.Element(section);
			return sectionElement != null ? sectionElement.Elements(element) : Enumerable.Empty<XElement>();
		}
	}
}
