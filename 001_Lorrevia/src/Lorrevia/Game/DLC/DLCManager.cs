using System.Collections.Generic;
using System.Xml.Linq;

namespace Lorrevia.Game.DLC
{
	/// <summary>
	/// A platform DLC definition: &lt;DLC id="..." .../&gt;; id is the game's DlcId.
	/// </summary>
	public abstract class DLC
	{
		protected string id;

		public string Id
		{
			get { return id; }
		}

		public abstract bool IsUnlocked(PlayerIndex playerIndex);

		/// <summary>
		/// False when the element has no id.
		/// </summary>
		public virtual bool FromXml(XElement xe)
		{
			id = (string)xe.Attribute("id");
			return !string.IsNullOrEmpty(id);
		}
	}

	/// <summary>
	/// The platform's DLC definitions (from PlatformConfig) and ownership. An unknown DLC is not owned.
	/// </summary>
	public abstract class DLCManager
	{
		protected static DLCManager instance;

		public static DLCManager Instance
		{
			get { return instance; }
		}

		private Dictionary<string, DLC> dlcs = new Dictionary<string, DLC>();

		protected DLCManager()
		{
			foreach (XElement xe in PlatformConfig.Elements("DLCs", "DLC"))
			{
				DLC dlc = CreateDLC();
				if (dlc.FromXml(xe))
				{
					dlcs[dlc.Id] = dlc;
				}
			}
		}

		protected abstract DLC CreateDLC();

		/// <summary>
		/// Keyed by DLC id.
		/// </summary>
		public Dictionary<string, DLC> DLCs
		{
			get { return dlcs; }
		}

		/// <summary>
		/// Null for an unknown id.
		/// </summary>
		public DLC GetDLC(string dlcId)
		{
			DLC dlc;
			if (dlcId == null || !dlcs.TryGetValue(dlcId, out dlc))
			{
				return null;
			}
			return dlc;
		}

		public bool OwnsDLC(PlayerIndex playerIndex, string dlcId)
		{
			DLC dlc = GetDLC(dlcId);
			return dlc != null && dlc.IsUnlocked(playerIndex);
		}

		public abstract void OpenPurchaseDLC(PlayerIndex playerIndex, string dlcId);
	}
}
