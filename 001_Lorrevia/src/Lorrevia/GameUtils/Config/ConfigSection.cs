/*
 * Groups named config items into one XML element and forwards load, save, default and apply calls
 * to each child, so sections can nest.
 */
using System.Xml.Linq;
using System.Collections.Generic;
using Lorrevia.Game.Storage;

namespace Lorrevia.GameUtils.Config
{

	public class ConfigSection : IConfigItem {
		protected string name;

		protected Dictionary<string, IConfigItem> items = new Dictionary<string, IConfigItem>( 4 );

		public ConfigSection(string name) {
			this.name = name;
		}

		public string Name {
			get {
				return name;
			}
		}


		public void AddItem(IConfigItem configItem) {
			// Dictionary.Add throws on a duplicate name, so each item in a section needs a
			// distinct Name.
			items.Add(configItem.Name, configItem);
		}

		public IConfigItem GetItem(string name) {
			IConfigItem item;
			if (items.TryGetValue(name, out item)) {
				return item;
			}
			return null;
		}


		/// <summary>
		/// Only recurses into nested sections; subclasses override it to copy live game state into
		/// their parameters before a save.
		/// </summary>
		protected virtual void Gather() {
			foreach (KeyValuePair<string, IConfigItem> kvp in items) {
				if (kvp.Value is ConfigSection) {
					( kvp.Value as ConfigSection ).Gather();
				}
			}
		}


		public virtual void Apply() {
			foreach (IConfigItem item in items.Values) {
				item.Apply();
			}
		}

		public ConfigSection GetSectionItem(string name) {
			return GetItem(name) as ConfigSection;
		}


		/// <summary>
		/// Returns null when the name is unknown or the parameter has a different T, so property
		/// getters built on it throw on a mismatch.
		/// </summary>
		public ConfigParameter<T> GetItem<T>(string name) {
			return GetItem(name) as ConfigParameter<T>;
		}


		public virtual void FromXml(XElement xe) {
			XElement section = xe.Element(Name);
			if (section != null) {
				foreach (IConfigItem item in items.Values) {
					item.FromXml(section);
				}
			} else {
				SetDefaults();
			}
		}


		public virtual void ToXml(XElement xe) {
			XElement section = new XElement(Name);
			foreach (IConfigItem item in items.Values) {
				item.ToXml(section);
			}
			xe.Add(section);
		}


		public virtual void SetDefaults() {
			foreach (IConfigItem item in items.Values) {
				item.SetDefaults();
			}
		}
	}


}
