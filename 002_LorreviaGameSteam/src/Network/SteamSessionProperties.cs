/*
 * Mirrors eight nullable integer slots into a Steam lobby's key/value data, with the slot index as
 * the key string. The lobby owner writes slots through the indexer or SetLobbyData, and each write
 * goes straight to Steam. Other members rebuild all their slots from the lobby data whenever the
 * lobby-data-updated event fires for this lobby. SetLobby pushes the slots already held into a
 * newly assigned lobby, whereas the lobby constructor pulls them from it. Dispose detaches the
 * event handler.
 */
using Lorrevia.Utils;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using SteamMatch = Steamworks.SteamMatchmaking;
using SteamUser = Steamworks.SteamUser;
using CSteamID = Steamworks.CSteamID;
using ESteamNotify = Steamworks.ELobbyComparison;
using EResult = Steamworks.EResult;
using UnityEngine;
using Steamworks;
using Lorrevia.Game.Network;

namespace Lorrevia.Game.Steam.Network
{
	public class SteamSessionProperties : ISessionProperties, IEnumerable<int?>, IDisposable
	{
		private CSteamID lobby;

		public CSteamID Lobby
		{
			get { return lobby; }
		}

		/// <summary>
		/// Chains to the parameterless constructor first so the eight slots exist before UpdateData
		/// indexes them.
		/// </summary>
		public SteamSessionProperties(CSteamID lobby) : this()
		{
			this.lobby = lobby;

			SteamNetworkInterface.Instance.OnLobbyDataUpdated += lobby_LobbyDataUpdated;
			UpdateData();
		}

		public void SetLobby(CSteamID lobby)
		{
			this.lobby = lobby;

			// Only non-null slots are written to the new lobby; keys already in it are neither
			// read nor deleted.
			SteamNetworkInterface.Instance.OnLobbyDataUpdated += lobby_LobbyDataUpdated;
			UpdateLobby();
		}

		public bool SetLobbyData(string id, string value)
		{
			if (lobby != CSteamID.Nil)
			{
				// Only the lobby owner may write; a null value is stored as an empty string.
				if (SteamMatch.GetLobbyOwner(lobby) == SteamUser.GetSteamID())
				{
					Debug.Log("Setting lobby data: " + id + " - " + value);
					if (value == null)
						value = string.Empty;

					if (!SteamMatch.SetLobbyData(lobby, id, value))
					{
						Debug.LogError("Error Setting lobby data!");
						return false;
					}
					else
					{
						return true;
					}
				}
				else
				{
					Debug.LogError("Not the lobby owner! " + SteamMatch.GetLobbyOwner(lobby) + " - " + SteamUser.GetSteamID());
					return false;
				}
			}
			else
			{
				Debug.LogError("No lobby available!");
				return false;
			}
		}

		/// <summary>
		/// Returns an empty string when no lobby is set; otherwise whatever Steam holds for the
		/// key.
		/// </summary>
		public string GetLobbyData(string id)
		{
			if (lobby != CSteamID.Nil)
			{
				return SteamMatch.GetLobbyData(lobby, id);
			}

			return string.Empty;
		}

		public void RefreshData()
		{
			if (lobby != CSteamID.Nil)
			{
				SteamMatch.RequestLobbyData(lobby);
			}
		}

		/// <summary>
		/// The slot count stays at eight because UpdateData, UpdateLobby and the constructor all
		/// hardcode indices 0 to 7; null means the slot is unset.
		/// </summary>
		protected List<int?> values = new List<int?>(8);

		public SteamSessionProperties()
		{
			for (int i = 0;i < 8;i++)
			{
				values.Add(null);
			}
		}

		private void lobby_LobbyDataUpdated(LobbyDataUpdate_t args)
		{
			if (args.m_ulSteamIDLobby != lobby.m_SteamID)
				return;	// Not our lobby.

			if (args.m_bSuccess == 0)	// It failed
				return;

			if (SteamMatch.GetLobbyOwner(lobby) == SteamUser.GetSteamID())
				return;	// We are host. Our values must not be ovewritten.

			// Ok, let's update our values
			UpdateData();
		}

		private void UpdateData()
		{
			// All slots are cleared first so a key removed from the lobby reads back as null.
			for (int i = 0; i < 8; i++)
				values[i] = null;

			int num = SteamMatch.GetLobbyDataCount(lobby);
			string idStr, valueStr;
			for (int i = 0; i < num; i++)
			{
				// Key and value are each read into a 64-character buffer. For example, key "3"
				// with value "12" sets values[3] to 12. Keys that ParseInt turns into anything
				// outside 0..7, including the -1 fallback, are skipped.
				SteamMatch.GetLobbyDataByIndex(lobby, i, out idStr, 64, out valueStr, 64);
				int index = GameMath.ParseInt(idStr, -1);
				if (index >= 0 && index < 8)
				{
					values[index] = GameMath.ParseInt(valueStr, 0);
				}
			}
		}

		private void UpdateLobby()
		{
			if (lobby != CSteamID.Nil)
			{
				for (int i = 0; i < 8; i++)
				{
					int? value = values[i];
					if (value.HasValue)
					{
						SteamMatch.SetLobbyData(lobby, GameMath.IntToString(i), GameMath.IntToString(values[i].Value));
					}
				}
			}
		}


		public int Count
		{
			get { return values.Count; }
		}

		public int? this[int index]
		{
			get 
			{
				// Out-of-range reads return null instead of throwing.
				if (index >= 0 && index < values.Count)
					return this.values[index];

				return null;
			}
			set
			{
				// With no lobby set, slots can change locally; with a lobby, only its owner may
				// change them.
				if (lobby != CSteamID.Nil)
				{
					if (SteamMatch.GetLobbyOwner(lobby) != SteamUser.GetSteamID())
						throw new Exception("A client can't change the session properties" + lobby + " - " + SteamUser.GetSteamID() + " - " + SteamMatch.GetLobbyOwner(lobby));
				}

				if (index >= 0 && index < values.Count)
				{
					int? oldValue = values[index];
					// An unchanged value makes no Steam call. Setting null deletes the key, so
					// other members' UpdateData resets that slot to null.
					if (oldValue != value)
					{
						values[index] = value;
						if (value.HasValue)
							SteamMatch.SetLobbyData(lobby, GameMath.IntToString(index), GameMath.IntToString(value.Value));
						else
							SteamMatch.DeleteLobbyData(lobby, GameMath.IntToString(index));
					}
				}
			}
		}

		public IEnumerator<int?> GetEnumerator()
		{
			return values.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return values.GetEnumerator();
		}

		public void Dispose()
		{
			// Guards against the network interface being gone at shutdown.
			if (SteamNetworkInterface.Instance != null)
				SteamNetworkInterface.Instance.OnLobbyDataUpdated -= lobby_LobbyDataUpdated;
		}
	}
}
