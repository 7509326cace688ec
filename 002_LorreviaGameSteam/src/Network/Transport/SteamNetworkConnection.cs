/*
 * A UNET connection that carries traffic over Steam P2P to the single Steam user in SteamId. The
 * owning SteamTransport supplies the channel configuration for sends, receives on its behalf, and
 * updates Ping from its ping exchange.
 */
using Steamworks;
using SteamMatch = Steamworks.SteamMatchmaking;
using UnityEngine;
using UnityEngine.Networking;
using Lorrevia.Game.Network.Transport;

namespace Lorrevia.Game.Steam.Network.Transport
{
	public class SteamNetworkConnection : NetworkConnection, ICustomTransportConnection
	{
		private CSteamID steamId;

		private SteamTransport transport;

		public CSteamID SteamId
		{
			get { return steamId; }
		}

		/// <summary>
		/// Starts at the same 0.2 s as SteamTransport.DEFAULT_PING until a pong arrives.
		/// </summary>
		float ping = 0.2f;

		public float Ping
		{
			get { return this.ping; }
		}

		public void SetPing(float ping)
		{
			this.ping = ping;
		}

		public SteamNetworkConnection()
		{
		
		}

		public SteamNetworkConnection(CSteamID steamId, SteamTransport transport)
		{
			this.steamId = steamId;
			this.transport = transport;
		}

		/// <summary>
		/// A send addressed to the local Steam user is looped straight back into TransportReceive.
		/// Unreliable UNET channels map to unreliable Steam sends and all others to reliable ones.
		/// The UNET channel id doubles as the Steam channel, which is how ReceiveData routes
		/// packets back. A failed send reports error 1.
		/// </summary>
		public override bool TransportSend(byte[] bytes, int numBytes, int channelId, out byte error)
		{
			// This packet is sent to ourse elves, no need to actually send it.
			if (steamId.m_SteamID == SteamUser.GetSteamID().m_SteamID)
			{
				TransportReceive(bytes, numBytes, channelId);
				error = 0;
				return true;
			}

			EP2PSend sendType = EP2PSend.k_EP2PSendReliable;

			var qos = transport.NetworkManager.connectionConfig.GetChannel((byte)channelId);
			if (qos == QosType.Unreliable || qos == QosType.UnreliableFragmented || qos == QosType.UnreliableSequenced)
			{
				sendType = EP2PSend.k_EP2PSendUnreliable;
			}

			bool ret = SteamNetworking.SendP2PPacket(steamId, bytes, (uint)numBytes, sendType, channelId);
			if (ret)
			{
				error = 0;
				return true;
			}
			else
			{
				Debug.LogError("Error sending packet!");
				error = 1;
				return false;
			}
		}

		public void CloseP2PSession()
		{
			SteamNetworking.CloseP2PSessionWithUser(steamId);
			// Clears the id after closing, so GetClient no longer matches this connection by Steam
			// user.
			steamId = CSteamID.Nil;
		}
	}
}
