using Logic;
using Logic.Mode;
using Lorrevia.Game;
using Lorrevia.Utils;
using System;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// This menu is shown when clicking on e.g. a player name in the list.
/// Locked when the player is the local player.
/// </summary>
public class PlayerDetailsMenu : MilkPanel {
	/// <summary>
	/// Name of the player
	/// </summary>
	public TextMeshProUGUI SectionTitle;
	
	/// <summary>
	/// The suffix to find the mute control
	/// </summary>
	public string MuteSuffix = "Mute";

	/// <summary>
	/// The suffix to find the kick control
	/// </summary>
	public string KickSuffix = "Kick";

	/// <summary>
	/// The suffix to find the ban control
	/// </summary>
	public string BanSuffix = "Ban";

	/// <summary>
	/// The suffix to find the 'favorite' control
	/// </summary>
	public string FavoriteSuffix = "Favorite";

	/// <summary>
	/// The suffix to find the permissions control
	/// </summary>
	public string PermissionsSuffix = "Permissions";

	/// <summary>
	/// Chooses where Gamer and UniqueId read from: the gamer passed in when true, otherwise the
	/// networked player.
	/// </summary>
	private bool usingGamer;

	private MilkNetworkPlayerBehaviour player;
	private IGamer gamer;

	/// <summary>
	/// Player mute control
	/// </summary>
	private MilkUISelector mute;

	/// <summary>
	/// Player permissions control
	/// </summary>
	private MilkUISelector permissions;

	/// <summary>
	/// The kick button
	/// </summary>
	private Button kick;

	/// <summary>
	/// The ban button
	/// </summary>
	private Button ban;

	/// <summary>
	/// The 'favorite' button
	/// </summary>
	private Button favorite;

	private IGamer Gamer => usingGamer ? gamer : player.Gamer;
	private string UniqueId => usingGamer ? gamer.UniqueId : player.Gamer.UniqueId;

	/// <summary>
	/// Sets the player we're looking at.
	/// </summary>
	/// <param name="player"></param>
	public void SetPlayer(MilkNetworkPlayerBehaviour player) {
		// All three fields are reset together so a menu reused for a new target never keeps the
		// previous gamer or player.
		this.player = player;
		this.gamer = null;
		this.usingGamer = false;

		if (this.player != null) {
			if (SectionTitle != null) {
				SectionTitle.text = this.player.Gamer.Gamertag.ToUpper();
			}

			if (mute != null) {
				// The selector index is the MuteLevels value cast to int, matching the order
				// FillMute adds options.
				mute.Value = (int) player.Muted;

				// cannot push it on you;
				if (player.isLocalPlayer) {
					mute.gameObject.SetActive(false);
				}
			}

			// Kick and ban are hidden from a guest and for the local player, where found.
			if (kick != null && (!MilkNetworkManager.singleton.IsHost || player.isLocalPlayer)) {
				kick.gameObject.SetActive(false);
			}

			if (ban != null && (!MilkNetworkManager.singleton.IsHost || player.isLocalPlayer)) {
				ban.gameObject.SetActive(false);
			}

			if ((permissions != null && !MilkNetworkManager.singleton.IsHost) || player.isLocalPlayer) {
				permissions.gameObject.SetActive(false);
			} else {
				bool customPermissions;
				// customPermissions is false when the player falls back to the farm-wide setting.
				PlayerPermissions perms = StageScript.Instance.FarmData.GetPermissionsForPlayer(player.Gamer, out customPermissions);

				// Index 0 is 'FarmGlobal'
				if (!customPermissions) {
					permissions.Value = 0;
				} else {
					// Modify for the extra FarmGlobal item
					permissions.Value = ((int)perms) + 1;
				}
			}

			UpdateFavorite();
		}
	}

	/// <summary>
	/// Sets the target to a gamer (and has no actions)
	/// </summary>
	/// <param name="player"></param>
	public void SetPlayer(IGamer player) {
		// A gamer who still has a PlayerScript on the stage is shown as a networked player
		// instead, so the actions stay available.
		if (BaseStageScript.HasInstance) {
			PlayerScript playerScript = StageScript.Instance.GetPlayerFromUniqueId(player.UniqueId);
			if (playerScript != null) {
				SetPlayer(MilkNetworkManager.singleton.GetPlayerFromSlot(playerScript.PlayerSlot));
				return;
			}
		}

		this.player = null;
		this.gamer = player;
		this.usingGamer = true;

		if (SectionTitle != null) {
			SectionTitle.text = Gamer.Gamertag.ToUpper();
		}

		if (mute != null) {
			mute.gameObject.SetActive(false);
		}

		if (kick != null) {
			kick.gameObject.SetActive(false);
		}

		// Let's determine permissions:
		bool customPermissions;
		// Reached only while no stage player matches the gamer, yet StageScript.Instance is used
		// without the HasInstance check made above.
		PlayerPermissions perms = StageScript.Instance.FarmData.GetPermissionsForPlayer(Gamer, out customPermissions);

		// Index 0 is 'FarmGlobal'
		if (!customPermissions) {
			permissions.Value = 0;
		} else {
			// Modify for the extra FarmGlobal item
			permissions.Value = ((int) perms) + 1;
		}

		UpdateFavorite();
	}

	/// <summary>
	/// Set the target to a player that could be a gamer, or networked player or both!
	/// </summary>
	/// <param name="player"></param>
	public void SetPlayer(RecentPlayer player) {
		// Remote player:
		if (!player.HasLeft) {
			// A player who has not left is still networked, so the overload with mute and kick is
			// used.
			SetPlayer(player.Player);
		} else {
			SetPlayer(player.Gamer);
		}
	}

	public override void Awake() {
		base.Awake();

		// Controls are found by name suffix and may be missing; the last argument is passed as
		// false for every lookup.
		mute = gameObject.GetComponentInChildrenWithSuffix<MilkUISelector>(MuteSuffix, false);
		kick = gameObject.GetComponentInChildrenWithSuffix<Button>(KickSuffix, false);
		ban = gameObject.GetComponentInChildrenWithSuffix<Button>(BanSuffix, false);
		permissions = gameObject.GetComponentInChildrenWithSuffix<MilkUISelector>(PermissionsSuffix, false);

		favorite = gameObject.GetComponentInChildrenWithSuffix<Button>(FavoriteSuffix, false);

		// Options are filled once here, before any SetPlayer call assigns a Value into them.
		FillMute();
		FillPermissions();
	}

	/// <summary>
	/// Update the favorite button text depending on if the
	/// target is a favorite or not.
	/// </summary>
	private void UpdateFavorite() {
		// Cannot favorite self.
		if (!usingGamer && player != null && player.isLocalPlayer) {
			favorite.gameObject.SetActive(false);
		} else {
			favorite.gameObject.SetActive(true);

			// Favourites are keyed by UniqueId, which works for both networked players and bare
			// gamers.
			bool isFave = FarmManager.Instance.IsFavorite(UniqueId);
			TextMeshProUGUI faveLabel = favorite.GetComponentInChildren<TextMeshProUGUI>(true);
			faveLabel.text = Localization.Get(isFave ? "RemoveFromFavorites" : "AddToFavorites", true);
		}
	}

	/// <summary>
	/// Fill in the mute options from the enum,
	/// since these are contiguous.
	/// </summary>
	private void FillMute() {
		mute.Options.Clear();

		// Adds four entries, MuteLevels 0 through 3; a fifth enum value would need this bound
		// raised.
		for (int i = 0; i <= 3; i++) {
			mute.Options.Add(Localization.Get("Mute_" + ((MilkNetworkPlayerBehaviour.MuteLevels) i).ToString(), true));
		}
	}

	private void FillPermissions() {
		permissions.Options.Clear();
		// Option 0 means "use the farm global setting", so PlayerPermissions value n sits at index
		// n + 1.
		permissions.Options.Add(Localization.Get("PermissionUseGlobal", true));
		// Adds PlayerPermissions None up to value 5; with None as 0 this gives options 1 to 6.
		for (PlayerPermissions pp = PlayerPermissions.None; (int) pp <= 5; pp++) {
			permissions.Options.Add(Localization.Get("Permission" + pp.ToString(), true));
		}		
	}

	#region Actions

	public void ActionFavorite() {
		FarmManager.Instance.ToggleFavorite(UniqueId, Gamer.Gamertag);

		UpdateFavorite();
	}
	
	public void ActionShowProfile() {
		PlatformInterface.Instance.ShowGamerCard(Lorrevia.GameUtils.Mode.GameManager.MainPlayerIndex.Value, Gamer);
	}
	
	public void ActionKick() {
		// only valid for players
		if (player == null) {
			return;
		}

		// Guarded on player because kicking needs a network slot, which a bare gamer lacks.
		PanelManager.Instance.ShowDialog(Localization.Get("KickPlayer", true).ToUpper(), string.Format(Localization.Get("KickPlayerConfirm", true), Gamer.Gamertag), true, OnKickConfirm);
	}

	public void ActionBan() {
		// A bare gamer may be banned, since the ban goes through FarmManager and needs no slot.
		if (!usingGamer && player == null) {
			return;
		}

		PanelManager.Instance.ShowDialog(Localization.Get("BanPlayer", true).ToUpper(), string.Format(Localization.Get("BanPlayerConfirm", true), Gamer.Gamertag), true, OnBanConfirm);
	}

	#endregion

	public override void ActionBack() {
		// Mute is applied only when backing out, not on each selector change.
		if (!usingGamer && player != null) {
			// Mute changed:
			player.SetMute((MilkNetworkPlayerBehaviour.MuteLevels) mute.Value);
		}

		// The permission control being active is checked because it was hidden for non-hosts and
		// the local player.
		if (permissions != null && permissions.gameObject.activeSelf && MilkNetworkManager.singleton.IsHost) {
			if (usingGamer || (player != null && !player.isLocalPlayer)) {
				bool customPermissions;
				PlayerPermissions perms = StageScript.Instance.FarmData.GetPermissionsForPlayer(Gamer, out customPermissions);

				bool useCustom = permissions.Value != 0;
				// With Value 0 this casts to -1, but it is only used when useCustom is true.
				PlayerPermissions desiredCustom = (PlayerPermissions) (permissions.Value - 1);

				// Writes and saves only on a real change, so backing out with no edit costs no
				// save.
				if (customPermissions != useCustom || perms != desiredCustom) {
					// Clear, and Kick to apply
					if (!usingGamer) {
						if (!useCustom) {
							// A connected player's slot is passed too, which the gamer-only
							// overloads below do not take.
							StageScript.Instance.FarmData.ClearPermissionsForPlayer(Gamer, player.slot);
						} else {
							StageScript.Instance.FarmData.SetPermissionsForPlayer(Gamer, player.slot, desiredCustom);
						}
					} else {
						if (!useCustom) {
							StageScript.Instance.FarmData.ClearPermissionsForPlayer(Gamer);
						} else {
							StageScript.Instance.FarmData.SetPermissionsForPlayer(Gamer, desiredCustom);
						}
					}
					// Save feels more safe here.
					StageScript.Instance.FarmData.Save(false);
				}
			} 
		}

		// Runs last so the changes above are made while the menu's target is still set.
		base.ActionBack();
	}

	#region Confirmation
	
	private void OnKickConfirm(bool confirm) {
		if (confirm) {
			if (player != null) {
				MilkNetworkManager.singleton.KickPlayer(player.slot);
			}

			// The details menu is popped after a confirmed kick, since its target is leaving.
			PanelManager.Instance.Pop();
		}
	}

	private void OnBanConfirm(bool confirm) {
		if (confirm) {
			if (usingGamer) {
				FarmManager.Instance.BanPlayer(Gamer);
			} else {
				if (player != null) {
					// Kicks before banning; the ban is skipped when the player has no gamer
					// attached.
					MilkNetworkManager.singleton.KickPlayer(player.slot);
					if (player.HasGamer) {
						FarmManager.Instance.BanPlayer(player.Gamer);
					}
				}

				PanelManager.Instance.Pop();
			}
		}
	}

	#endregion
}
