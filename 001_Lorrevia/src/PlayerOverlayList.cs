/*
 * Creates 16 overlay items, each with a fixed player index. Every frame it updates the first N of
 * them, where N is the smaller of 16 and the network player count, and hides the rest.
 */
using UnityEngine;

using MN = MilkNetworkPlayerBehaviour;
using PD = PlayerScript;
using System.Collections.Generic;

// Dynamic number of players
class PlayerOverlayList : MonoBehaviour {
	public GameObject PlayerItemPrefab;
	private List<PlayerOverlayItem> playerItems = new List<PlayerOverlayItem>(16);

	/// <summary>
	/// Starts at 16, so the first Update hides every item beyond the current player count.
	/// </summary>
	private int lastPlayerSize = 16;

	private void Awake() {
		// Must support at least 16 players,
		for (int i = 0; i < 16; i++) {
			var go = Instantiate(PlayerItemPrefab, transform);
			PlayerOverlayItem poi = go.GetComponent<PlayerOverlayItem>();
			poi.SetIndex(i);
			playerItems.Add(poi);
		}
	}

	private void Update() {
		// Player size:
		int pSize = 0;
		int itemSize = playerItems.Count;
		if (MilkNetworkManager.singleton != null) {
			// Without a network manager pSize stays 0, and all items up to the previous count are
			// hidden.
			pSize = Mathf.Min(itemSize, MilkNetworkManager.singleton.PlayerCount);
		}

		// Update gamers:
		if (pSize > 0) {
			// Get the camera positions for the first time only.
			Vector3 camForward = StageScript.Instance.LocalPlayer.Controller.ThirdPersonCamera.transform.forward;
			Vector3 camRight = StageScript.Instance.LocalPlayer.Controller.ThirdPersonCamera.transform.right;
			// The camera axes, the local position and the gamertags button are read once per frame
			// and shared by all items.
			Vector3 playerPos = StageScript.Instance.LocalPlayer.transform.position;
			bool showAll = StageScript.Instance.LocalPlayer.Input.InputGroup.GetButtonValue(Lorrevia.Input.InputGroup.ButtonID.GamerTags);
			for (int i = 0; i < pSize; i++) {
				playerItems[i].UpdatePlayer(showAll, camForward, camRight, playerPos);
			}
		}

		// Hide any items past this point:
		for (int i = pSize; i < lastPlayerSize; i++) {
			// Only items between the new count and last frame's count are hidden; items hidden in
			// earlier frames stay hidden.
			playerItems[i].Hide();
		}

		lastPlayerSize = pSize;
	}
}
