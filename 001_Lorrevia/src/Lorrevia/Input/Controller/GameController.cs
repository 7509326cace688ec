using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace Lorrevia.Input.Controller
{
	/// <summary>
	/// A player's binds, one GameControllerBinds for each action id.
	/// </summary>
	public class GameController
	{
		List<GameControllerBinds> binds;

		internal GameController(List<GameControllerBinds> binds)
		{
			this.binds = binds;
		}

		public List<GameControllerBinds> GetBindList()
		{
			return binds;
		}

		/// <summary>
		/// Null for an action without binds.
		/// </summary>
		public GameControllerBinds GetBinds(int id)
		{
			return binds.Find(b => b.Id == id);
		}

		internal XElement ToXml()
		{
			return new XElement("Controls", binds.Select(b => b.ToXml()));
		}

		internal void FromXml(XElement element)
		{
			foreach (XElement saved in element.Elements("Binds"))
			{
				GameControllerBinds b = GetBinds((int)saved.Attribute("Id"));
				if (b != null)
				{
					b.FromXml(saved);
				}
			}
		}
	}
}
