/*
 * Shows one network player's gamertag, with a talk or mute prefix, and a compass arrow pointing
 * toward that player. The owning list calls UpdatePlayer each frame with the camera axes and the
 * local position. The item finds its player through the index given by SetIndex. The label stays
 * fully opaque for half of FadeTime after the player last talked or the show-all input was last
 * seen, fades out over the other half, and is then deactivated. The compass sprites are loaded
 * once into a static array that every item shares.
 */
using System.Text;
using Lorrevia.Utils;
using TMPro;
using UnityEngine;
using UnityEngine.U2D;
using UnityEngine.UI;

using MN = MilkNetworkPlayerBehaviour;
using PD = PlayerScript;

class PlayerOverlayItem : MonoBehaviour {
	private const float FadeTime = 1f;

	public SpriteAtlas CompassAtlas;

	private StringBuilder stringBuilder = new StringBuilder();

	private TextMeshProUGUI gamertagLabel;
	private Image compass;

	private CanvasGroup canvasGroup;

	private int index;

	private float lastTalkTime;
	private float lastShowPlayersTime;

	public void SetIndex(int index) => this.index = index;

	#region Compass Sprite Code

	private enum Compass {
		VeryClose,
		Close,
		Mid,
		Far,
	}

	private static Sprite[] compassSprites;

	/// <summary>
	/// Only the first call loads anything; because the array is static, atlases given to later
	/// items are ignored.
	/// </summary>
	private static void CheckSprites(SpriteAtlas atlas) {
		if (compassSprites == null) {
			compassSprites = new Sprite[4];
			for (int i = 0; i < 4; i++) {
				// Sprite names follow the enum order, so array index 0 to 3 matches VeryClose to
				// Far.
				compassSprites[i] = atlas.GetSprite("Compass_" + ((Compass) i).ToString());
			}
		}
	}

	private const float Compass_VeryCloseDistance = 10;
	private const float Compass_CloseDistance = 40;
	private const float Compass_MidDistance = 80;

	/// <summary>
	/// A distance of 25 falls through the first test and passes the second, so it returns index 1
	/// (Close). Anything 80 or more returns Far.
	/// </summary>
	private static Sprite GetSprite(float distance) {
		if (distance < Compass_VeryCloseDistance) {
			return compassSprites[0];
		} else if (distance < Compass_CloseDistance) {
			return compassSprites[1];
		} else if (distance < Compass_MidDistance) {
			return compassSprites[2];
		} else {
			return compassSprites[3];
		}
	}

	#endregion

	private void Awake() {
		CheckSprites(CompassAtlas);

		canvasGroup = GetComponent<CanvasGroup>();

		gamertagLabel = gameObject.GetComponentInChildrenWithSuffix<TextMeshProUGUI>("Name", false);
		compass = gameObject.GetComponentInChildrenWithSuffix<Image>("Compass", false);
	}

	public void UpdatePlayer(bool showAll, Vector3 camForward, Vector3 camRight, Vector3 playerPos) {
		MN player = MilkNetworkManager.singleton.GetPlayerFromIndex(index);

		// Not an active player:
		if (player == null || player.Gamer == null) {
			gameObject.SetActive(false);
			return;
		}

		// Find talking / show all statuses
		float time = Time.time;

		if (player.IsTalking) {
			lastTalkTime = time;
		}

		if (showAll) {
			lastShowPlayersTime = time;
		}

		// Figure out opacity:
		float lastTalk = Mathf.Max(lastShowPlayersTime, lastTalkTime);
		// Worked example: 0.25 s since the last talk gives 0.25, so (0.25-0.5)*2 clamps to 0 and
		// opacity is 1. At 0.75 s the fade is 0.75, giving 0.5 and opacity 0.5. At 1 s or later
		// opacity is 0.
		float lastTalkFade = Mathf.Clamp01((time - lastTalk) / FadeTime);
		float opacity = 1 - Mathf.Clamp01((lastTalkFade - 0.5f)*2);

		canvasGroup.alpha = opacity;
		// The list keeps calling UpdatePlayer on deactivated items, and the final SetActive(true)
		// brings them back once they should show again.
		if (canvasGroup.alpha <= 0){
			gameObject.SetActive(false);
			return;
		}

		PD playerSD = StageScript.Instance.GetPlayerFromSlot(player.slot);
			
		// Doesn't exist!?
		if (playerSD == null) {
			gameObject.SetActive(false);
			return;
		}

		// Grab position based on world
		if (!playerSD.IsRemote) {
			// Clearing the colour hides the arrow for the local player.
			compass.color = Color.clear;
			compass.sprite = GetSprite(0);
		} else {
			Vector3 compWorldPos = playerSD.transform.position;

			var localPlayer = StageScript.Instance.LocalPlayer;

			// While the local player is inside a house, the arrow is reset to no rotation and uses
			// the closest sprite.
			if (localPlayer.IsInHouse) {
				compass.transform.localRotation = Quaternion.identity;
				compass.sprite = GetSprite(0);
			} else {

				if (playerSD.IsInHouse) {
					// Point at the house the player is in.
					compWorldPos = playerSD.House.WorldPosition;
				}

				var offset = compWorldPos - playerPos;

				// Get actual distance and direction:
				float dist = offset.magnitude;

				// Both vectors are flattened to XZ. Their dot products with the camera's right and
				// forward axes give the target's direction in camera space. The angle is treated
				// as radians and offset by -90 degrees for the arrow's rotation.
				float dotRight = Vector2.Dot(offset._XZ().normalized, camRight._XZ().normalized);
				float dotForward = Vector2.Dot(offset._XZ().normalized, camForward._XZ().normalized);
				float angle = GameMath.VectorAngle(new Vector2(dotRight, dotForward));

				compass.transform.localRotation = Quaternion.AngleAxis(Mathf.Rad2Deg * angle - 90, Vector3.forward);
				compass.sprite = GetSprite(dist);
			}
		}

		stringBuilder.Length = 0;

		// Talking means the player talked within the last FadeTime. The talk prefix takes
		// precedence over the mute prefix, which appears for any non-default mute level.
		bool talking = (time - lastTalkTime < FadeTime);

		if (talking) {
			stringBuilder.Append(Localization.GetSnippet("{Talk}"));
		} else if (player.Muted != default(MN.MuteLevels)) {
			stringBuilder.Append(Localization.GetSnippet("{Mute}"));
		}

		stringBuilder.Append(player.Gamer.Gamertag);

		gamertagLabel.SetLabelText(stringBuilder);

		gameObject.SetActive(true);
	}

	public void Hide() {
		if (gameObject.activeSelf) {
			gameObject.SetActive(false);
		}
	}
}
