/*
 * Initializes UNET connections created for Steam with a fresh id, used as both host id and
 * connection id.
 */
using UnityEngine.Networking;

namespace Lorrevia.Game.Steam.Network.Transport
{
	public static class SteamTransportHelper
	{
		static int nextConnectionId = 0;

		public static void ForceInitialize(this NetworkConnection conn, HostTopology topology)
		{
			// Pre-increment makes the first id 1; the static counter is shared by every caller and
			// never reset.
			int id = ++nextConnectionId;
			conn.Initialize("steam", id, id, topology);
		}
	}
}
