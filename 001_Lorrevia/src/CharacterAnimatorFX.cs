/*
 * Turns a player's events into visual effects, positional sounds and gamepad vibration. Start
 * subscribes to the player's work, vehicle, state, teleport and house-transition events and to
 * stage join/leave events, then adds one 3D AudioSource that all sounds share. Work effects run
 * from Player_OnStartWork into DelayedAnimFX, which picks a WorkEffectDefinition from the
 * interaction animation and plays its player and tile parts either at once or after the
 * interaction time. Most effects require the player to be near the local player or in the same
 * house, and vibration runs only for the non-remote player. One coroutine field keeps a single
 * vibration effect at a time, and Update drives a steady vehicle rumble whenever that field is
 * null.
 */
using UnityEngine;
using UnityEngine.Audio;
using System.Collections;
using Lorrevia.Input;
using Logic.Farm;
using Logic.Farm.Contents;
using Logic.Farm.House;
using Logic.Farm.House.Contents;
using System.Collections.Generic;
using Lorrevia.Utils;

public class CharacterAnimatorFX : MonoBehaviour
{
	/// <summary>
	/// Default output group. playClipGroup and playPlayerFX reassign the shared AudioSource each
	/// time, because a work effect may have switched it to its own override group.
	/// </summary>
	public AudioMixerGroup MixerGroup;

	[Header("Work FX")]
	public WorkEffectDefinition PlowFX;
	public WorkEffectDefinition PlantFX;
	public WorkEffectDefinition BuildFX;
	public WorkEffectDefinition BuildFenceFX;
	public WorkEffectDefinition BuildFurnitureFX;
	public WorkEffectDefinition FeedFX;
	public WorkEffectDefinition FishFX;
	public WorkEffectDefinition WaterFX;
	public WorkEffectDefinition ResourcesFX;
	public WorkEffectDefinition HarvestCropFX;
	public WorkEffectDefinition HarvestTreeFX;

	[Header("Vehicle FX")]
	public WorkEffectDefinition VehicleInteractFX;
	public WorkEffectDefinition VehicleWaterFX;

	public GameObject VehicleAppearFXPrefab;
	public GameObject VehicleDisappearFXPrefab;

	[Header("Vehicle Vibration")]
	public VibrationEffectDefinition VehicleAppearVibration;
	public VibrationEffectDefinition VehicleDisappearVibration;

	/// <summary>
	/// Base motor strengths for the vehicle rumble in Update, multiplied by the idle or moving
	/// value.
	/// </summary>
	[Range(0.0f, 1.0f)]
	public float Vibration_LeftVibration;

	[Range(0.0f, 1.0f)]
	public float Vibration_RightVibration;

	[Range(0.0f, 1.0f)]
	public float Vibration_VehicleIdle_Value;

	[Range(0.0f, 1.0f)]
	public float Vibration_VehicleMoving_Value;

	[Header("Jump Fence")]
	public ClipGroup JumpFenceSound;
	public VibrationEffectDefinition JumpVibration;

	[Header("Deco Emote Switch")]
	public ClipGroup DecoEmoteSwitchSound;
	public GameObject DecoEmoteSwitchFX;
	public VibrationEffectDefinition DecoEmoteSwitchVibration;

	[Header("Other FX")]
	public GameObject TeleportFXPrefab;
	public GameObject EnterHouseFXPrefab;
	public ClipGroup EnterHouseSfx;

	private PlayerScript player;
	private AudioSource _audio;
	private CharacterFootsteps footsteps;

	/// <summary>
	/// Written by updateBigBuildingTiles and read by playTileFX. The min/max pairs are inclusive
	/// tile ranges covering a multi-tile footprint.
	/// </summary>
	private bool isBigBuilding = false;
	private FarmTileId minBuildingId;
	private FarmTileId maxBuildingId;
	private Int2 minFurnitureBounds;
	private Int2 maxFurnitureBounds;

	/// <summary>
	/// The running vibration coroutine, or null once PerformVibrationEffect finishes. Update only
	/// applies the vehicle rumble while this is null.
	/// </summary>
	private IEnumerator vibrationCoroutine;

	private void Start()
	{
		player = GetComponent<PlayerScript>();
		footsteps = GetComponentInChildren<CharacterFootsteps>(true);
		if (player != null)
		{
			player.OnStartWork += Player_OnStartWork;
			player.OnVehicleStateChanged += Player_OnVehicleStateChanged;
			player.OnStateChanged += StateChanged;
			if (footsteps != null)
				footsteps.EnableVibration = !player.IsRemote;
			player.OnTeleport += Player_OnTeleport;
			player.OnBeginHouseTransition += Player_OnBeginHouseTransition;
			// The end-of-transition handler is subscribed only for remote players, and the handler
			// also returns early for any non-remote player.
			if (player.IsRemote)
				player.OnEndHouseTransition += Player_OnEndHouseTransition;
		}
		if (BaseStageScript.HasInstance)
		{
			StageScript.Instance.OnPlayerAdded += StageScript_OnPlayerJoinsOrQuits;
			StageScript.Instance.OnPlayerRemoved += StageScript_OnPlayerJoinsOrQuits;
		}

		// Created at runtime and used for every sound here: fully 3D, linear falloff from 1 to 15
		// units, with doppler off so a moving player causes no pitch shift.
		_audio = gameObject.AddComponent<AudioSource>();
		_audio.outputAudioMixerGroup = MixerGroup;
		_audio.spatialBlend = 1.0f;
		_audio.rolloffMode = AudioRolloffMode.Linear;
		_audio.minDistance = 1.0f;
		_audio.maxDistance = 15.0f; // same as AmbientSoundRandom
		_audio.priority = 100;
		_audio.dopplerLevel = 0.0f;
	}

	/// <summary>
	/// Compares squared horizontal (XZ) distance with the squared range, which avoids a square
	/// root. Example: with a range of 20 the threshold is 400, so offsets of 12 and 15 give 144 +
	/// 225 = 369 and count as close. Returns false when there is no stage or no local player.
	/// </summary>
	public static bool isCloseToLocalPlayer(Vector3 pos)
	{
		if (!StageScript.HasInstance || !StageScript.Instance.HasLocalPlayer)
			return false;
		return (pos._XZ() - StageScript.Instance.LocalPlayer.transform.position._XZ()).sqrMagnitude < GameGlobals.Gameplay_AnimatorFxMaxRange * GameGlobals.Gameplay_AnimatorFxMaxRange;
	}

	void playClipGroup(ClipGroup clip)
	{
		// A null group is silently skipped.
		if (clip == null)
			return;
		_audio.outputAudioMixerGroup = MixerGroup;
		clip.Play(_audio);
	}

	/// <summary>
	/// For a remote player, plays when they become visible to the local player: they finish
	/// entering the local player's house, or they finish leaving while the local player is outside.
	/// </summary>
	void Player_OnEndHouseTransition(PlayerScript player, bool isEntering)
	{
		if (!player.IsRemote || !StageScript.Instance.HasLocalPlayer)
			return;

		if ((isEntering && StageScript.Instance.LocalPlayer.House == player.House) || (!isEntering && !StageScript.Instance.LocalPlayer.IsInHouse))
		{
			StartCoroutine(EnterHouseEffectDelayed());
			playClipGroup(EnterHouseSfx);
		}
	}

	/// <summary>
	/// The local player always hears their own transition. A remote player gets the sound and a
	/// dissolve effect, 0.45 s later, when they leave the local player's view: entering while the
	/// local player is outside, or leaving the local player's house.
	/// </summary>
	void Player_OnBeginHouseTransition(PlayerScript player, bool isEntering)
	{
		if (!StageScript.Instance.HasLocalPlayer)
			return;

		if (!player.IsRemote)
		{
			playClipGroup(EnterHouseSfx);
		}
		else if ((isEntering && !StageScript.Instance.LocalPlayer.IsInHouse) || (!isEntering && StageScript.Instance.LocalPlayer.House == player.House))
		{
			StartCoroutine(EnterHouseEffectDelayed(0.45f));
			playClipGroup(EnterHouseSfx);
		}
	}

	/// <summary>
	/// Acts only when this component's player is remote. With no delay it waits for end of frame
	/// instead, and it spawns the effect only if the player is still close at that moment.
	/// </summary>
	IEnumerator EnterHouseEffectDelayed(float delayTime = 0.0f)
	{
		if (player.IsRemote)
		{
			if (delayTime > 0.0f)
				yield return new WaitForSeconds(delayTime);
			else
				yield return new WaitForEndOfFrame(); // hack for only activating dissolve shader when character material is back to normal

			if (isCloseToLocalPlayer(player.transform.position))
				Instantiate(EnterHouseFXPrefab, player.transform.position, Quaternion.identity);
		}
	}

	private void OnDestroy()
	{
		if (BaseStageScript.HasInstance)
		{
			StageScript.Instance.OnPlayerAdded -= StageScript_OnPlayerJoinsOrQuits;
			StageScript.Instance.OnPlayerRemoved -= StageScript_OnPlayerJoinsOrQuits;
		}
	}

	/// <summary>
	/// Shows the teleport effect where another player joins or leaves, but only in the local
	/// player's house context and within range. This component's own player is ignored.
	/// </summary>
	private void StageScript_OnPlayerJoinsOrQuits(PlayerScript player)
	{
		if (player != this.player)
		{
			if (StageScript.Instance.LocalPlayer.IsInHouse != player.IsInHouse || StageScript.Instance.LocalPlayer.House != player.House ||
				!isCloseToLocalPlayer(player.transform.position))
				return;
			Instantiate(TeleportFXPrefab, player.transform.position, Quaternion.identity);
		}
	}

	/// <summary>
	/// The new and old positions are range-checked separately, so a teleport into or out of view
	/// shows only the visible end.
	/// </summary>
	private void Player_OnTeleport(Vector3 posNew, Vector3 posOld)
	{
		if (TeleportFXPrefab != null)
		{
			if (isCloseToLocalPlayer(posNew))
				Instantiate(TeleportFXPrefab, posNew, Quaternion.identity);
			if (isCloseToLocalPlayer(posOld))
				Instantiate(TeleportFXPrefab, posOld, Quaternion.identity);
		}

	}

	private void StateChanged(PlayerScript.PlayerState state)
	{
		switch (state)
		{
			case PlayerScript.PlayerState.GestureStart:
			case PlayerScript.PlayerState.GestureEnd:
			case PlayerScript.PlayerState.WorkGestureStart:
			case PlayerScript.PlayerState.WorkGestureEnd:
				// Gesture transitions give feedback only when the current gesture is slotted and
				// allows transition FX, and the player is in the local player's house context.
				if (player.IsCurrentGestureSlotted && player.CurrentGesture.AllowTransitionFx)
				{
					if (StageScript.Instance.LocalPlayer.IsInHouse != player.IsInHouse || StageScript.Instance.LocalPlayer.House != player.House)
						break;
					if (DecoEmoteSwitchFX != null)
					{
						Instantiate(DecoEmoteSwitchFX, player.transform.position, Quaternion.identity);
					}
					playClipGroup(DecoEmoteSwitchSound);

					if (!player.IsRemote && DecoEmoteSwitchVibration != null)
					{
						StartVibrationEffect(DecoEmoteSwitchVibration);
					}
				}
				break;
			// The fence-jump sound has no range check; only the AudioSource falloff limits who
			// hears it.
			case PlayerScript.PlayerState.JumpingFence:
			{
				playClipGroup(JumpFenceSound);

				if (!player.IsRemote && JumpVibration != null)
				{
					StartVibrationEffect(JumpVibration);
				}
				break;
			}
		}
	}

	/// <summary>
	/// Entering a vehicle spawns the appear effect and leaving it spawns the disappear effect. Both
	/// are parented to this object, so they follow the player.
	/// </summary>
	void Player_OnVehicleStateChanged(PlayerScript player)
	{
		if (!isCloseToLocalPlayer(player.transform.position))
			return;

		if (VehicleAppearFXPrefab != null && player.UsingVehicle)
		{
			Instantiate(VehicleAppearFXPrefab, transform);

			if (!player.IsRemote && VehicleAppearVibration != null)
			{
				StartVibrationEffect(VehicleAppearVibration);
			}
		}
		else if (!player.UsingVehicle && VehicleDisappearFXPrefab != null)
		{
			Instantiate(VehicleDisappearFXPrefab, transform);

			if (!player.IsRemote && VehicleDisappearVibration != null)
			{
				StartVibrationEffect(VehicleDisappearVibration);
			}
		}
	}

	/// <summary>
	/// Clears isBigBuilding, then inspects only the first farm work tile and the first house tile.
	/// A footprint larger than 1 on either axis sets the flag and fills that list's bounds; for
	/// example, a 2x1 building has Size.x = 2 and counts as big. A 1x1 item leaves the flag false.
	/// </summary>
	void updateBigBuildingTiles()
	{
		isBigBuilding = false;
		var list = player.WorkState.WorkTiles;
		if (list.Count > 0 && list[0].Contents != null && list[0].Contents.IsBaseBuilding)
		{
			var baseBuildingContents = list[0].Contents as BaseBuildingTileContents;
			var def = baseBuildingContents.ShopItemDefinition as BaseBuildingDefinition;
			if (def.Size.x > 1 || def.Size.y > 1)
			{
				isBigBuilding = true;
				FarmData.GetBuildingBounds(def, baseBuildingContents.BaseBuilding.TopLeftTile, baseBuildingContents.BaseBuilding.Rotation,
					out minBuildingId, out maxBuildingId);
			}
		}

		var hList = player.WorkState.HouseTiles;
		if (hList.Count > 0 && hList[0].ContentsAny != null)
		{
			var baseFurnitureContents = hList[0].ContentsAny;
			var def = baseFurnitureContents.Definition;
			if (def.Size.x > 1 || def.Size.y > 1)
			{
				isBigBuilding = true;
				HouseData.GetFurnitureBounds(def, baseFurnitureContents.BaseFurniture.TopLeftTile, baseFurnitureContents.BaseFurniture.Rotation,
					out minFurnitureBounds, out maxFurnitureBounds);
			}
		}
	}

	/// <summary>
	/// House work outside the local player's house is ignored. The interaction time becomes the
	/// delay before triggered effect parts play. Bounds are refreshed before the range check.
	/// </summary>
	void Player_OnStartWork(PlayerScript player)
	{
		if (!BaseStageScript.HasInstance || !StageScript.Instance.HasLocalPlayer)
			return;

		if (player.WorkState.WorkSite == PlayerScript.WorkStateInfo.WorkSites.House && !(StageScript.Instance.LocalPlayer.IsInHouse && player.House == StageScript.Instance.LocalPlayer.House))
			return;

		float t;
		CharacterAnimator.InteractionAnimation anim = CharacterAnimator.GetInteractionAnimation(player);
		float time = CharacterAnimator.GetInteractionTime(anim, out t);

		updateBigBuildingTiles();

		if (!isCloseToLocalPlayer(player.transform.position))
			return;

		StartCoroutine(DelayedAnimFX(anim, time, player.WorkState.WorkItemDefinition));
	}

	/// <summary>
	/// The effect is parented to the player. Without UsePlayerScale it is counter-scaled by 1 /
	/// localScale.x so its world size stays constant, and the offset is scaled the same way so it
	/// lands at the same world offset. Example: a player scale of 2 gives local scale 0.5 and a
	/// local offset of Offset * 0.5, so the world offset is Offset. Only the x component of the
	/// scale is used.
	/// </summary>
	private void playPlayerFX(WorkEffectDefinition def)
	{
		if (def.FxPrefab != null)
		{
			GameObject fxObj = Instantiate(def.FxPrefab, transform);
			if (!def.UsePlayerScale)
			{
				float scale = 1.0f / transform.localScale.x;
				fxObj.transform.localScale = new Vector3(scale, scale, scale);
				fxObj.transform.localPosition = def.Offset * scale;
			}
			else
			{
				fxObj.transform.localPosition = def.Offset;
			}
		}

		if (def.Sound != null && def.Sound.HasClips)
		{
			if (def.OverrideMixerGroup != null)
			{
				_audio.outputAudioMixerGroup = def.OverrideMixerGroup;
			}
			else
			{
				_audio.outputAudioMixerGroup = MixerGroup;
			}

			def.Sound.Play(_audio);
		}

		if (!player.IsRemote && def.Vibration != null)
		{
			StartVibrationEffect(def.Vibration);
		}
	}

	/// <summary>
	/// Any running vibration is stopped before the enable check, so a new request cancels the old
	/// one even when vibration is turned off.
	/// </summary>
	private void StartVibrationEffect(VibrationEffectDefinition def)
	{
		if (vibrationCoroutine != null)
		{
			StopCoroutine(vibrationCoroutine);
		}

		if (!Gamepad.VibrationEnabled || !InputManager.PlayerIndicesHasGamepad)
			return;

		vibrationCoroutine = PerformVibrationEffect(def);
		StartCoroutine(vibrationCoroutine);
	}

	/// <summary>
	/// Uses realtimeSinceStartup, so Time.timeScale has no effect on it, and samples the curve at
	/// normalized time t / Length. Example: with Length 0.5 s at t = 0.25 the curve is read at 0.5;
	/// a curve value of 0.5 with LeftVibration 0.8 gives 0.4. A Length of 0 or less skips the loop.
	/// The motors are always zeroed at the end.
	/// </summary>
	private IEnumerator PerformVibrationEffect(VibrationEffectDefinition def)
	{
		float startTime = Time.realtimeSinceStartup;
		int l = def.VibrationCurve.length;

		float t = 0.0f;

		while (t < def.Length)
		{
			float curveValue = def.VibrationCurve.Evaluate(t / def.Length);
			Gamepad.VibrateFor(InputManager.PlayerIndices, def.LeftVibration * curveValue, def.RightVibration * curveValue);

			yield return null;

			t = Time.realtimeSinceStartup - startTime;
		}
		
		Gamepad.VibrateFor(InputManager.PlayerIndices, 0.0f, 0.0f);
		vibrationCoroutine = null;
	}

	/// <summary>
	/// Placement work recomputes bounds first. Each listed tile gets one effect, or the whole big
	/// footprint when isBigBuilding is set. The rotation is 180 + 90 * WorkRotation degrees, so
	/// rotation 1 gives 270°.
	/// </summary>
	private void playTileFX(WorkEffectDefinition def)
	{
		if (def.TileFxPrefab == null)
			return;

		if (player == null)
			return;
		if (player.WorkState.WorkType == WorkType.Place)
		{
			// calculate building bounds
			updateBigBuildingTiles();
		}

		// house tiles also
		foreach (var tile in player.WorkState.HouseTiles)
		{
			if (isBigBuilding)
			{
				for (int i = minFurnitureBounds.x; i <= maxFurnitureBounds.x; ++i)
				{
					for (int j = minFurnitureBounds.y; j <= maxFurnitureBounds.y; ++j)
					{
						var pos = GameGlobals.House_BaseChunkPosition + GameGlobals.House_GetTilePosition(new Int2(i,j));
						int rot = player.WorkState.WorkRotation;
						Instantiate(def.TileFxPrefab, pos, Quaternion.AngleAxis(180 + 90 * rot, Vector3.up));
					}
				}
			}
			else
			{
				int rot = player.WorkState.WorkRotation;
				Instantiate(def.TileFxPrefab, tile.WorldPosition, Quaternion.AngleAxis(180 + 90 * rot, Vector3.up));
			}
		}

		foreach (var tile in player.WorkState.WorkTiles)
		{
			if (isBigBuilding)
			{
				// big building FX

				for (int i = minBuildingId._TileX; i <= maxBuildingId._TileX; ++i)
				{
					for (int j = minBuildingId._TileY; j <= maxBuildingId._TileY; ++j)
					{
						var id = new FarmTileId(new Int2(i, j));
						var pos = GameGlobals.GetTilePosition(id, tile.FloorHeight);
						Instantiate(def.TileFxPrefab, pos, Quaternion.AngleAxis(180 + 90 * player.WorkState.WorkRotation, Vector3.up));
					}
				}
			}
			else
			{
				// small building FX
				int rot = player.WorkState.WorkRotation;
				// Fence rotation is decoded from the border encoding, and the flip flag is
				// discarded. Small tiles use 90 * rot with no 180° offset.
				if (player.WorkState.WorkItemDefinition is FenceDefinition)
				{
					bool isFlipped;
					rot = (int)BorderHelper.DecodeBorderFlip(player.WorkState.WorkRotation, out isFlipped);
				}
				Instantiate(def.TileFxPrefab, tile.WorldPosition, Quaternion.AngleAxis(90 * rot, Vector3.up));
			}
		}
	}

	/// <summary>
	/// Maps the interaction animation to an effect definition. Build uses the fence effect for
	/// Fence items. Resource and gas animations inside a house use the furniture effect unless the
	/// work is a harvest. Recipes choose a stage by the tool's completed steps, clamped to the
	/// array: with 3 stages and 5 steps, index 2 is used.
	/// </summary>
	IEnumerator DelayedAnimFX(CharacterAnimator.InteractionAnimation anim, float delay, FarmItemDefinition def = null)
	{
		WorkEffectDefinition fxDefinition = null;

		switch (anim)
		{
			case CharacterAnimator.InteractionAnimation.Plow:
				fxDefinition = PlowFX;
				break;
			case CharacterAnimator.InteractionAnimation.Plant:
				fxDefinition = PlantFX;
				break;
			case CharacterAnimator.InteractionAnimation.Build:

				if (player.WorkState.WorkItemDefinition != null && player.WorkState.WorkItemDefinition.Category == ShopItemType.Fence)
				{
					fxDefinition = BuildFenceFX;
				}
				else
				{
					fxDefinition = BuildFX;
				}
				break;

			case CharacterAnimator.InteractionAnimation.FeedAnimal:
				fxDefinition = FeedFX;
				break;
			case CharacterAnimator.InteractionAnimation.HarvestFish:
				fxDefinition = FishFX;
				break;
			case CharacterAnimator.InteractionAnimation.HarvestCrop:
				fxDefinition = HarvestCropFX;
				break;
			case CharacterAnimator.InteractionAnimation.HarvestTree:
				fxDefinition = HarvestTreeFX;
				break;
			case CharacterAnimator.InteractionAnimation.Water:
				fxDefinition = WaterFX;
				break;

			case CharacterAnimator.InteractionAnimation.BuySellResources:
			case CharacterAnimator.InteractionAnimation.RefillGas:
				if (player.IsInHouse && player.WorkState.WorkType != WorkType.Harvest)
				{
					// laying down decoration
					fxDefinition = BuildFurnitureFX;
				}
				else
				{
					fxDefinition = ResourcesFX;
				}
				break;

			case CharacterAnimator.InteractionAnimation.VehicleInteract:
				fxDefinition = VehicleInteractFX;
				break;

			case CharacterAnimator.InteractionAnimation.VehicleWater:
				fxDefinition = VehicleWaterFX;
				break;

			case CharacterAnimator.InteractionAnimation.Recipe_Cook:
			case CharacterAnimator.InteractionAnimation.Recipe_Paint:
			case CharacterAnimator.InteractionAnimation.Recipe_Song:
				{
					if (player.WorkState.HouseTiles.Count > 0)
					{
						var tc = player.WorkState.HouseTiles[0].ContentsMid;
						if (tc != null && tc.Category == HouseTileContentsType.Tool)
						{
							var tool = (tc as HouseToolTileContents).Tool;

							var recipe = ShopManager.GetResources(tool.CurrentRecipe);
							if (recipe.WorkEffectStages != null && recipe.WorkEffectStages.Length > 0)
							{
								fxDefinition = recipe.WorkEffectStages[Mathf.Clamp((int)tool.CompletedSteps, 0, recipe.WorkEffectStages.Length - 1)];
							}
						}
					}
				}
				break;
		}

		// Parts not bound to the trigger play at once. Triggered parts wait for the interaction
		// time and play right after the footsteps reset.
		if (fxDefinition != null)
		{
			if (!fxDefinition.PlayOnTrigger)
				playPlayerFX(fxDefinition);
			if (!fxDefinition.TilePlayOnTrigger)
				playTileFX(fxDefinition);

			if (fxDefinition.AnyPlayOnTrigger)
			{
				if (delay > 0)
					yield return new WaitForSeconds(delay);
				// IMPORTANT: play footsteps sound immediately before vfx for harmony with audio music track
				if (footsteps != null)
				{
					footsteps.Reset();
				}
				if (fxDefinition.PlayOnTrigger)
					playPlayerFX(fxDefinition);
				if (fxDefinition.TilePlayOnTrigger)
					playTileFX(fxDefinition);
			}
		}

		yield break;
	}

	/// <summary>
	/// The vehicle rumble is refreshed every frame for the local player while no vibration effect
	/// is running. A speed above 0.1 counts as moving.
	/// </summary>
	void Update()
	{
		if (player != null && !player.IsRemote && player.UsingVehicle && vibrationCoroutine == null)
		{
			// idle - Vibration_VehicleIdle_Value
			// moving - Vibration_VehicleMoving_Value

			float scale = player.Controller.Speed > 0.1f ? Vibration_VehicleMoving_Value : Vibration_VehicleIdle_Value;
			Gamepad.VibrateFor(InputManager.PlayerIndices, Vibration_LeftVibration * scale, Vibration_RightVibration * scale);
		}
	}

	/// <summary>
	/// Motor strengths range from 0 to 1 and are scaled by VibrationCurve, which is sampled over
	/// normalized time. Length is in real-time seconds.
	/// </summary>
	[System.Serializable]
	public class VibrationEffectDefinition
	{
		[Range(0.0f, 1.0f)]
		public float LeftVibration;

		[Range(0.0f, 1.0f)]
		public float RightVibration;

		public float Length;

		public AnimationCurve VibrationCurve;
	}
}
