/*
 * Bridges UNET's NetworkManager to Steam P2P for a SteamSession lobby. A host starts UNET without
 * a listening socket and adds a SteamNetworkConnection for each lobby member whose P2P session
 * request it accepts. A client builds one connection to the lobby owner and hands it to the
 * manager as an external client. Update must run regularly: it refreshes lobby members on the
 * host, flushes UNET channels, drops dead or departed connections, feeds incoming packets to their
 * connections, and exchanges one-byte ping/pong packets to estimate each connection's ping.
 * Dispose closes every member's P2P session and releases the Steam callback.
 */
using UnityEngine;
using Steamworks;
using SteamMatch = Steamworks.SteamMatchmaking;
using UnityEngine.Networking;
using Lorrevia.Game.Network.Transport;
using System.Collections.Generic;
using System;

namespace Lorrevia.Game.Steam.Network.Transport
{
	public class SteamTransport : IDisposable, ITransport
	{
		private NetworkManager networkManager;

		/// <summary>
		/// The network manager.
		/// </summary>
		public NetworkManager NetworkManager
		{
			get { return this.networkManager; }
		}

		private SteamSession session;




		/// <summary>
		/// Used by CreateP2PConnectionWithPeer to initialize every connection. The host takes it
		/// from NetworkServer after StartHost, and a client builds it from the manager's
		/// configuration.
		/// </summary>
		private HostTopology hostTopology;

		public const float DEFAULT_PING = 0.2f;
		public const float MAX_PING = 1f;
		private const float PING_INTERVAL = 5f;

		/// <summary>
		/// Lobby member snapshot, refreshed only while hosting. CheckDisconnections and ReceiveData
		/// test membership against it on their server paths.
		/// </summary>
		private List<CSteamID> lobbyIds = new List<CSteamID>();

		private Callback<P2PSessionRequest_t> p2pSessionRequested;

		/// <summary>
		/// Ping traffic uses its own Steam channels. ReceiveData only reads channels below the
		/// configured ChannelCount, so these packets never reach UNET.
		/// </summary>
		private const int PING_CHANNEL_PING = 1024;
		private const int PING_CHANNEL_PONG = 1025;

		/// <summary>
		/// The first buffer holds the sequence byte last sent, which wraps from 255 to 0; the
		/// second is the receive buffer for both ping channels.
		/// </summary>
		private byte[] pingPacketData = new byte[1];
		private byte[] pingPacketData2 = new byte[1];

		public SteamTransport(NetworkManager nm, SteamSession session)
		{
			this.networkManager = nm;
			this.session = session;
			
			// Steam interface initialization

			this.p2pSessionRequested = Callback<P2PSessionRequest_t>.Create(OnP2PSessionRequested);

			if (session.IsHost)
			{
				// Stops UNET from opening a socket, so every remote connection arrives through
				// Steam.
				NetworkServer.dontListen = true;
				nm.StartHost();
				this.hostTopology = NetworkServer.hostTopology;
			}
			else
			{
				this.hostTopology = new HostTopology(nm.connectionConfig, nm.maxConnections);
				// Closes any earlier session with the owner before the hello packet opens a fresh
				// one.
				SteamNetworking.CloseP2PSessionWithUser(session.LobbyOwner);

				var conn = CreateP2PConnectionWithPeer(session.LobbyOwner);
				var client = new NetworkClient(conn);
				client.SetNetworkConnectionClass<SteamNetworkConnection>();
				nm.UseExternalClient(client);
			}
		}

		public void Dispose()
		{
			if (session != null)
			{
				// Closes the session with every current member, not only the ones that have
				// connections.
				int lobbyMembers = SteamMatch.GetNumLobbyMembers(session.Lobby);
				for (int i = 0; i < lobbyMembers; i++)
				{
					var member = SteamMatch.GetLobbyMemberByIndex(session.Lobby, i);

					SteamNetworking.CloseP2PSessionWithUser(member);
				}

				session = null;
			}

			if (p2pSessionRequested != null)
			{
				this.p2pSessionRequested.Dispose();
				this.p2pSessionRequested = null;
			}
		}

		private void OnP2PSessionRequested(P2PSessionRequest_t pCallback)
		{
			Debug.Log("P2P session request received");

			CSteamID clientId = pCallback.m_steamIDRemote;
			// Requests are accepted only while hosting and only from current lobby members; any
			// other request goes unanswered.
			if (NetworkServer.active && IsMemberInSteamLobby(clientId))
			{
				Debug.Log("P2P connection accepted");
				SteamNetworking.AcceptP2PSessionWithUser(clientId);

				var steamConnection = CreateP2PConnectionWithPeer(clientId);
				NetworkServer.AddExternalConnection(steamConnection);
			}
		}

		public void RemoveConnection(NetworkConnection nc)
		{
			if (nc is SteamNetworkConnection)
			{
				var steamCon = nc as SteamNetworkConnection;
				SteamNetworking.CloseP2PSessionWithUser(steamCon.SteamId);
			}
		}

		public bool IsMemberInSteamLobby(CSteamID steamUser)
		{
			int lobbyMembers = SteamMatch.GetNumLobbyMembers(session.Lobby);
			for (int i = 0; i < lobbyMembers; i++)
			{
				CSteamID memberSteamID = SteamMatch.GetLobbyMemberByIndex(session.Lobby, i);
				if (memberSteamID.m_SteamID == steamUser.m_SteamID)
				{
					return true;
				}
			}

			return false;
		}

		public bool IsConnectedToUNETServer()
		{
			// A host counts as connected whenever its server is active, while a client needs its
			// connection's isConnected.
			return networkManager != null && networkManager.client != null
				&& networkManager.client.connection != null && (NetworkServer.active || networkManager.client.connection.isConnected);
		}

		private void FlushChannels()
		{
			if (NetworkServer.active)
			{
				var list = NetworkServer.connections;
				for (int i = 0; i < list.Count; i++)
				{
					var conn = list[i];
					if (conn != null)
					{
						conn.FlushChannels();
					}
				}
			}
			else
			{
				// Update only reaches this after IsConnectedToUNETServer has confirmed that the
				// client connection exists.
				networkManager.client.connection.FlushChannels();
			}
		}

		private void UpdateLobbyIds()
		{
			lobbyIds.Clear();
			int lobbyMembers = SteamMatch.GetNumLobbyMembers(session.Lobby);
			for (int i = 0; i < lobbyMembers; i++)
			{
				lobbyIds.Add(SteamMatch.GetLobbyMemberByIndex(session.Lobby, i));
			}
		}

		private void CheckDisconnections()
		{
			if (NetworkServer.active)
			{
				var connections = NetworkServer.connections;
				for (int i = 0; i < connections.Count; i++)
				{
					var conn = connections[i] as SteamNetworkConnection;
					if (conn != null)
					{
						// A user who left the lobby gets the Disconnect handler, a closed session
						// and removal. A member whose session is neither active nor connecting is
						// disconnected and removed, but its session is left open.
						if (!lobbyIds.Contains(conn.SteamId))
						{
							// This user has gone, disconnect
							Debug.LogWarning("User " + SteamFriends.GetFriendPersonaName(conn.SteamId) + " no longer in the lobby, removing");

							conn.InvokeHandlerNoData(MsgType.Disconnect);
							SteamNetworking.CloseP2PSessionWithUser(conn.SteamId);
							NetworkServer.RemoveExternalConnection(conn.connectionId);
						}
						else
						{
							// Check user is still connected
							P2PSessionState_t p2pState;
							if (SteamNetworking.GetP2PSessionState(conn.SteamId, out p2pState) && p2pState.m_bConnectionActive == 0 && p2pState.m_bConnecting == 0)
							{
								Debug.LogWarning("Connection no longer active, removing " + conn.connectionId + " " + SteamFriends.GetFriendPersonaName(conn.SteamId));
								conn.InvokeHandlerNoData(MsgType.Disconnect);
								NetworkServer.RemoveExternalConnection(conn.connectionId);
							}
						}
					}
				}
			}
			else
			{
				P2PSessionState_t p2pState;
				// A client only watches its session with the lobby owner and raises Disconnect
				// when that session is neither active nor connecting.
				if (SteamNetworking.GetP2PSessionState(session.LobbyOwner, out p2pState) && p2pState.m_bConnectionActive == 0 && p2pState.m_bConnecting == 0)
				{
					Debug.LogWarning("Connection no longer active, disconnecting");
					networkManager.client.connection.InvokeHandlerNoData(MsgType.Disconnect);
				}
			}
		}

		public void Update()
		{
			if (!IsConnectedToUNETServer())
				return;

			// Only the host needs lobbyIds, since only the server branches read it.
			if (NetworkServer.active)
			{
				UpdateLobbyIds();
			}

			// Disconnection checks run before receiving, so packets from removed users find no
			// connection; on the host an unknown sender may then be re-added.
			FlushChannels();
			CheckDisconnections();
			ReceiveData();
			UpdatePing();
		}
		
		private void ReceiveData()
		{
			uint msgLength;

			int steamChannels = networkManager.connectionConfig.ChannelCount;
			for (int steamChannel = 0; steamChannel < steamChannels; steamChannel++)
			{
				while (SteamNetworking.IsP2PPacketAvailable(out msgLength, steamChannel))
				{
					// A new buffer is allocated for each packet, sized to the length Steam
					// reports.
					byte[] msgBuffer = new byte[msgLength];

					CSteamID senderId;

					if (SteamNetworking.ReadP2PPacket(msgBuffer, msgLength, out msgLength, out senderId, steamChannel))
					{
						NetworkConnection receiveConn;
						if (NetworkServer.active)
						{
							// On the host, a sender with no connection is closed and skipped if it
							// is outside the lobby. If it is a member with an active session, a
							// new connection is created and the packet delivered. Otherwise
							// receiveConn stays null and the packet is dropped.
							receiveConn = GetClient(senderId);
							if (receiveConn == null)
							{
								// Check if the sender is in the lobby. Otherwise disconnect
								if (!lobbyIds.Contains(senderId))
								{
									Debug.Log("P2P connection from an user outside the lobby. Closing.");
									SteamNetworking.CloseP2PSessionWithUser(senderId);
									continue;
								}

								P2PSessionState_t p2pSession;
								if (SteamNetworking.GetP2PSessionState(senderId, out p2pSession) && Convert.ToBoolean(p2pSession.m_bConnectionActive))
								{
									Debug.Log("P2P connection is still established. Resetting.");
									receiveConn = CreateP2PConnectionWithPeer(senderId);
									SteamNetworking.AcceptP2PSessionWithUser(senderId);
									NetworkServer.AddExternalConnection(receiveConn);
								}
							}
						}
						else
						{
							// On the client, data arrives on its only socket
							if (networkManager.client == null)
							{
								// Returning here leaves any remaining packets on every channel for
								// a later Update.
								return;
							}
							receiveConn = networkManager.client.connection;

							if (!receiveConn.isReady)
							{
								// Packets arriving while the client connection is not ready, such
								// as the host's empty hello, first raise the Connect handler.
								receiveConn.InvokeHandlerNoData(MsgType.Connect);
							}
						}

						// Deliver the data via the Transport Layer
						if (receiveConn != null)
						{
							receiveConn.TransportReceive(msgBuffer, Convert.ToInt32(msgLength), steamChannel);
						}
					}
				}
			}
		}

		private void UpdatePing()
		{
			float time = Time.realtimeSinceStartup;
			// Every 5 seconds the sequence byte is incremented and sent to each Steam connection
			// on the ping channel.
			if (time - lastPingCheck > PING_INTERVAL)
			{
				lastPingCheck = time;
				pingPacketData[0]++;
				if (NetworkServer.active)
				{
					var list = NetworkServer.connections;
					for (int i = 0; i < list.Count; i++)
					{
						var conn = list[i] as SteamNetworkConnection;
						if (conn != null)
						{
							SteamNetworking.SendP2PPacket(conn.SteamId, pingPacketData, 1, EP2PSend.k_EP2PSendUnreliableNoDelay, PING_CHANNEL_PING);
						}
					}
				}
				else
				{
					if (networkManager != null && networkManager.client != null)
					{
						var conn = networkManager.client.connection as SteamNetworkConnection;
						SteamNetworking.SendP2PPacket(conn.SteamId, pingPacketData, 1, EP2PSend.k_EP2PSendUnreliableNoDelay, PING_CHANNEL_PING);
					}
				}
			}


			uint msgLength;
			while (SteamNetworking.IsP2PPacketAvailable(out msgLength, PING_CHANNEL_PONG))
			{
				CSteamID senderId;
				if (SteamNetworking.ReadP2PPacket(pingPacketData2, 1, out msgLength, out senderId, PING_CHANNEL_PONG))
				{
					SteamNetworkConnection steamConn;
					if (NetworkServer.active)
					{
						steamConn = GetClient(senderId) as SteamNetworkConnection;
					}
					else
					{
						if (networkManager != null && networkManager.client != null)
						{
							steamConn = networkManager.client.connection as SteamNetworkConnection;
						}
						else
						{
							steamConn = null;
						}
					}

					if (steamConn != null)
					{
						// A pong carrying the current sequence sets ping to time since the last
						// send. For example, a send at 100.0 and a pong read at 100.08 give 0.08
						// s. A pong with an older sequence sets 1 s.
						if (pingPacketData2[0] == pingPacketData[0])
						{
							steamConn.SetPing(time - lastPingCheck);
						}
						else
						{
							steamConn.SetPing(MAX_PING);
						}
					}
				}
			}

			// Every incoming ping is echoed back unchanged on the pong channel.
			while (SteamNetworking.IsP2PPacketAvailable(out msgLength, PING_CHANNEL_PING))
			{
				CSteamID senderId;
				if (SteamNetworking.ReadP2PPacket(pingPacketData2, 1, out msgLength, out senderId, PING_CHANNEL_PING))
				{
					SteamNetworking.SendP2PPacket(senderId, pingPacketData2, 1, EP2PSend.k_EP2PSendUnreliableNoDelay, PING_CHANNEL_PONG);
				}
			}
		}

		public NetworkConnection CreateP2PConnectionWithPeer(CSteamID peer)
		{
			Debug.Log("Sending P2P acceptance message and creating remote client reference for UNET server");

			// Send a "hello" packet to the other client so they can initialize their client with a reference to us once they know how
			// to reference us.
			SteamNetworking.SendP2PPacket(peer, null, 0, EP2PSend.k_EP2PSendReliable, 0);

			// Create a SteamNetworkConnection for this remote client.
			SteamNetworkConnection steamConnection = new SteamNetworkConnection(peer, this);
			// Gives the connection a fresh id from SteamTransportHelper.
			steamConnection.ForceInitialize(hostTopology);

			return steamConnection;
		}

		private float lastPingCheck;

		public NetworkConnection GetClient(CSteamID steamId)
		{
			// While hosting, traffic from the local Steam user is mapped to the first server
			// connection.
			if (steamId.m_SteamID == SteamUser.GetSteamID().m_SteamID && NetworkServer.active && NetworkServer.connections.Count > 0)
			{
				// This is just us sending messages to ourself, don't search for the adequate client
				return NetworkServer.connections[0];
			}

			// Search for the adequate client in the list
			for (int i = 0; i < NetworkServer.connections.Count; i++)
			{
				// Matches by the raw 64-bit id and returns null when no Steam connection has it.
				SteamNetworkConnection conn = NetworkServer.connections[i] as SteamNetworkConnection;

				if (conn != null && conn.SteamId.m_SteamID == steamId.m_SteamID)
				{
					return conn;
				}
			}

			return null;
		}
	}
}
