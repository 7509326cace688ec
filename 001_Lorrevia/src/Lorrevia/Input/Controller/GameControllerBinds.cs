using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace Lorrevia.Input.Controller
{
	/// <summary>
	/// The binds of one action: a list for each device that can take the action (empty once cleared), holding
	/// one bind at most.
	/// </summary>
	public class GameControllerBinds
	{
		public readonly int Id;
		public readonly string Name;
		public readonly InputType Type;

		Dictionary<Controller, List<GameControllerBind>> binds = new Dictionary<Controller, List<GameControllerBind>>();

		internal GameControllerBinds(int id, string name, InputType type, params Controller[] devices)
		{
			Id = id;
			Name = name;
			Type = type;
			foreach (Controller device in devices)
			{
				binds.Add(device, new List<GameControllerBind>());
			}
		}

		/// <summary>
		/// Rows are shown in action order.
		/// </summary>
		public int Order
		{
			get
			{
				return Id;
			}
		}

		/// <summary>
		/// Conflict groups, as bits: the actions are all used at once in play, so they share one.
		/// </summary>
		public int Group
		{
			get
			{
				return 1;
			}
		}

		/// <summary>
		/// Which way a two-key axis runs ("Horizontal" asks left then right); no action is such an axis.
		/// </summary>
		public string Category
		{
			get
			{
				return string.Empty;
			}
		}

		/// <summary>
		/// Null when the device cannot take the action.
		/// </summary>
		public List<GameControllerBind> GetBindList(Controller controller)
		{
			List<GameControllerBind> list;
			binds.TryGetValue(controller, out list);
			return list;
		}

		/// <summary>
		/// Replaces the bind of the bind's device.
		/// </summary>
		public void SetBind(GameControllerBind bind)
		{
			binds[bind.Controller] = new List<GameControllerBind> { bind };
		}

		public void ClearBinds(Controller controller)
		{
			List<GameControllerBind> list = GetBindList(controller);
			if (list != null)
			{
				list.Clear();
			}
		}

		/// <summary>
		/// An input for every bind, on every device.
		/// </summary>
		public List<IInput> GetInputs()
		{
			return binds.Values.SelectMany(list => list).Select(bind => bind.GetInput()).ToList();
		}

		internal XElement ToXml()
		{
			return new XElement("Binds", new XAttribute("Id", Id),
				binds.Select(list => new XElement(list.Key.ToString(), list.Value.Select(bind => bind.ToXml()))));
		}

		/// <summary>
		/// Takes the lists that ToXml wrote, for the devices that can take the action.
		/// </summary>
		internal void FromXml(XElement element)
		{
			foreach (XElement device in element.Elements())
			{
				Controller controller = (Controller)Enum.Parse(typeof(Controller), device.Name.LocalName);
				List<GameControllerBind> list = GetBindList(controller);
				if (list != null)
				{
					list.Clear();
					list.AddRange(device.Elements().Select(bind => new GameControllerBind(controller, bind)));
				}
			}
		}
	}
}
