using System.Collections;
using System.Collections.Generic;
using Lorrevia.Utils;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Networking;

internal class FWFNetworkServerBehaviour : NetworkBehaviour {

	/// <summary>
	/// Called on the server when the object is spawned. This routine starts a coroutine that periodically updates session properties. Session properties contain information
	/// that can be fetched from the UI before joining the game. This function exists in the server so that the session properties are a single source of authority.
	/// </summary>
	public override void OnStartServer() {
		base.OnStartServer();
		StartCoroutine(UpdateProperties());
	}

	/// <summary>
	/// While the server is running, this function will update session properties every so often. Properties include information like farm badges.
	/// </summary>
	/// <returns></returns>
	private IEnumerator UpdateProperties() {
		// The loop ends only when the network manager is gone or this instance is no longer the
		// host; a missing session, stage or farm just waits for the next 20-second tick.
		while (true) {
			// Send session property updates every 20 seconds to keep them as current as possible.
			yield return new WaitForSecondsRealtime(20f);

			// Make sure the network manager still exists.
			if (MilkNetworkManager.singleton == null) {
				// Stop for good rather than polling a manager that no longer exists.
				yield break;
			}

			// We only want the host to manage session updates.
			if (!MilkNetworkManager.singleton.IsHost) {
				yield break;
			}

			// Make sure the current session exists.
			if (MilkNetworkManager.singleton.Session == null) {
				// These checks skip one update and retry later, since the stage and farm can load
				// after the server starts.
				continue;
			}

			// Make sure we've actually loaded the stage.
			if (!BaseStageScript.HasInstance) {
				continue;
			}

			// Make sure we still have a valid farm.
			if (StageScript.Instance.FarmData == null) {
				continue;
			}

			// Attempt to update the session properties.
			StageScript.Instance.FarmData.FillSessionProperties(MilkNetworkManager.singleton.Session.SessionProperties);
		}
	}

	/// <summary>
	/// Nothing is synced through this behaviour's state, so deserialization reads nothing.
	/// </summary>
	public override void OnDeserialize(NetworkReader reader, bool initialState) {
		return;
	}

	private void UNetVersion() {
		return;
	}

	/// <summary>
	/// Returning false reports that nothing was written, so no state update goes out for this
	/// object.
	/// </summary>
	public override bool OnSerialize(NetworkWriter writer, bool forceAll) {
		return false;
	}
}
