/*
 * Loads and saves a tree of config sections and parameters as one XML file through the storage
 * manager, either machine-wide or for one player when a PlayerIndex was given. Load resets every
 * item to its defaults and then posts a read. When the read finishes, OnConfigLoaded applies the
 * values and marks the config as loaded. Save first gathers live values into the parameters, then
 * posts a write that rebuilds the whole document. Reads and writes log errors instead of throwing,
 * so a missing or broken file leaves the defaults in force.
 */
using System;
using System.Xml.Linq;
using System.IO;
using Lorrevia.Utils;
using Lorrevia.Game.Storage;
using System.Xml;

namespace Lorrevia.GameUtils.Config {

	public class ConfigFile : ConfigSection {
		string filename;
		protected bool configLoaded = false;
		/// <summary>
		/// Null selects the machine-wide storage path in Load and Save; only the second constructor
		/// sets it.
		/// </summary>
		PlayerIndex? playerIndex;

		public ConfigFile(string filename, string name) : base(name) {
			this.filename = filename;
		}

		public ConfigFile(string filename, string name, PlayerIndex playerIndex) : this(filename, name) {
			this.playerIndex = playerIndex;
		}

		public bool ConfigLoaded { get { return configLoaded; } }

		/// <summary>
		/// The parameter shadows the configLoaded field, so the callback is what gets posted, not
		/// the flag.
		/// </summary>
		public void Load(Action configLoaded = null) {
			SetDefaults();
			if (playerIndex == null) {
				StorageManager.Instance.Post(
					new StorageManager.MachineIOOperation(this.loadData),
					configLoaded,
					OnConfigLoaded
				);
			} else {
				StorageManager.Instance.Post(
					playerIndex.Value,
					new StorageManager.PlayerIOOperation(this.loadData_Player),
					configLoaded,
					OnConfigLoaded
				);
			}

		}


		/// <summary>
		/// Runs Apply and sets the flag whatever ex holds; parameters is invoked only when it is an
		/// Action.
		/// </summary>
		void OnConfigLoaded(object parameters, Exception ex) {
			Apply();
			configLoaded = true;
			if (parameters is Action) {
				( parameters as Action )();
			}
		}


		public void Save() {
			Gather();
			if (playerIndex == null) {
				StorageManager.Instance.Post(
					new StorageManager.MachineIOOperation(this.saveData),
					null
				);
			} else {
				StorageManager.Instance.Post(
					playerIndex.Value,
					new StorageManager.PlayerIOOperation(this.saveData_Player),
					null
				);
			}
		}


		void loadData_Player(IStorageFile container, object parameters, Future<string> debugInfo) {
			loadData(container,parameters);
		}


		void loadData(IStorageFile container, object parameters) {
			if (container == null) {
				return;
			}
			if (container.FileExists(filename)) {
				try {
					using (Stream readStream = container.OpenFile(filename, FileMode.Open)) {
						// Items read from the root element itself, matching saveData, which writes
						// them directly under an element named after this file's name.
						XDocument d = XDocument.Load(XmlReader.Create(readStream));
						foreach (IConfigItem item in items.Values) {
							item.FromXml(d.Root);
						}
						readStream.Close();
					}
				} catch (Exception e) {
					UnityEngine.Debug.LogError(e);
				}
			}
		}


		void saveData_Player(IStorageFile container, object parameters, Future<string> debugInfo) {
			saveData(container, parameters);
		}


		void saveData(IStorageFile container, object parameters) {
			if (container == null) {
				return;
			}
			try {
				XDocument d = new XDocument();
				XElement root = new XElement(name);
				foreach (IConfigItem item in items.Values) {
					item.ToXml(root);
				}
				d.Add(root);

				using (Stream writeStream = container.OpenFile(filename, FileMode.Create)) {
					XmlWriterSettings writerSettings = new XmlWriterSettings();
					writerSettings.OmitXmlDeclaration = true;
					writerSettings.Indent = true;
					using (XmlWriter writer = XmlWriter.Create(writeStream, writerSettings)) {
						d.Save(writer);
						writer.Close();
					}
					writeStream.Close();
				}
			} catch (System.Exception e) {
				UnityEngine.Debug.LogError(e.Message);
			}
		}
	}




}
