/*
 * The main menu panel. It shows Resume or New Farm depending on whether any local farm exists, and
 * it routes the menu actions. PlayFarm is the shared entry for starting a farm. It rejects farms
 * whose Version exceeds the accepted limit, checks online permission for non-local farms, and
 * starts the game. Online farms then go to a network status panel, and local farms go straight to
 * stage loading.
 */
using Logic.Mode;
using TMPro;
using UI.Menu;
using UnityEngine;
using UnityEngine.UI;

using Debug = UnityEngine.Debug;
using FarmWithFriendsModeData = Logic.Mode.FarmWithFriendsGameData;
using GameUtils = Lorrevia.GameUtils;
using ISignedInGamer = Lorrevia.Game.ISignedInGamer;
using Lorrevia.GameUtils.Mode;
using Lorrevia;
using Lorrevia.Utils;
using Lorrevia.Input;
using PlatformInterface = Lorrevia.Game.PlatformInterface;

public class MainScreen : MilkPanel
{
	void OnEnable()
	{
		GameObject resumeButton = SceneUtils.GetChildWithSuffix(gameObject, "Resume", true);
		GameObject newFarmButton = SceneUtils.GetChildWithSuffix(gameObject, "NewFarm", true);
		GameObject switchPlayerButton = SceneUtils.GetChildWithSuffix(gameObject, "ChangeUser", true);

		Selectable selected = null;

		// With no FarmManager instance, this takes the else branch, so Resume is shown.
		if (Logic.Mode.FarmManager.Instance != null && Logic.Mode.FarmManager.Instance.Farms.Count == 0)
		{
			resumeButton.SetActive(false);
			newFarmButton.SetActive(true);
			selected = newFarmButton.GetComponentInChildren<Selectable>();
		}
		else
		{
			resumeButton.SetActive(true);
			newFarmButton.SetActive(false);
			selected = resumeButton.GetComponentInChildren<Selectable>();
		}

		// Selection is forced only when the button to focus changed and the last selected widget
		// exists but is hidden, such as a now-inactive Resume.
		if (selected != startSelected)
		{
			startSelected = selected;
			if (LastSelectedWidget != null && !LastSelectedWidget.gameObject.activeSelf)
			{
				startSelected.Select();
			}
		}

		// The change-user button is always hidden here.
		switchPlayerButton.gameObject.SetActive(false);
	}

	protected override void OnInteractable(bool value)
	{
		base.OnInteractable(value);
		if(value)
		{
			// Reapplies the button layout on each return to interactable, because farms may have
			// been added since.
			OnEnable();
			NewsPanel news = GetComponentInChildren<NewsPanel>();
			if(news != null)
				news.UpdateText();
		}
	}

	public void ActionExit()
	{
		PanelManager.Instance.ShowDialog(Localization.Get("ExitGame"), Localization.Get("ExitGameConfirm"), false, OnExitDialog);
	}

	public void ActionSwitchProfile()
	{
		if (!GameManager.MainPlayerIndex.HasValue)
		{
			return;
		}

		ISignedInGamer gamer = PlatformInterface.Instance.GetGamer(GameManager.MainPlayerIndex.Value);

		// Switching profile needs both a main player index and a main gamepad; otherwise it does
		// nothing.
		if(!gamer.MainGamepad.HasValue)
		{
			return;
		}

		GamepadIndex mainGamepad = gamer.MainGamepad.Value;

		GameObject go = PanelManager.Instance.Switch("UI/Menu/Title", true);

		PressAToStart pats = go.GetComponent<PressAToStart>();

		// Sends that gamepad's A press to the title panel, as if the player had pressed A there.
		pats.PressedA(mainGamepad, true);
	}

	public void ActionContinue()
	{
		if (Logic.Mode.FarmManager.Instance == null)
		{
			// Creates the farm manager for player one if none exists yet, then resumes the first
			// farm in its list.
			Logic.Mode.FarmManager.Initialize(PlayerIndex.One);
		}

		if (Logic.Mode.FarmManager.Instance.Farms.Count == 0)
		{
			return;
		}

		LocalFarmHeader farm = Logic.Mode.FarmManager.Instance.Farms[0];

		PlayFarm(farm);
	}

	public void ActionCreate()
	{
		FarmListScreen.CreateFarm(farmCreated);
	}

	public void ActionFindFarms()
	{
		ISignedInGamer gamer = PlatformInterface.Instance.GetGamer(GameUtils.Mode.GameManager.MainPlayerIndex.Value);

		if (gamer != null && !gamer.AllowOnlineSessions)
		{
			GameInit.Instance.ShowOnlineRestrictionMessage(gamer.PlayerIndex);
			return;
		}

		PanelManager.Instance.Push("UI/Menu/FindGames");
	}

	void farmCreated(bool success, LocalFarmHeader lfh)
	{
		if (!success)
		{
			return;
		}

		PlayFarm(lfh);
	}

	public static void PlayFarm(LocalFarmHeader farm)
	{
		// Farms above this Version are not loaded; a message box is shown instead.
		if (farm.Version > 79)
		{
			PanelManager.Instance.ShowMessageBox(Localization.Get("VersionMismatchTitle"), Localization.Get("VersionMismatchText"));
			return;
		}

		if (farm.PlayMode != PlayMode.Local)
		{
			ISignedInGamer gamer = PlatformInterface.Instance.GetGamer(GameManager.MainPlayerIndex.Value);

			// A null gamer counts as allowed.
			if (gamer != null && !gamer.AllowOnlineSessions)
			{
				// After the restriction message, the player may switch the farm to Local; PlayFarm
				// is then called again, and the online check no longer applies.
				GameInit.Instance.ShowOnlineRestrictionMessage(gamer.PlayerIndex, delegate
				{
					if (PanelManager.Instance != null)
					{
						PanelManager.Instance.ShowDialog(Localization.Get("OnlineRestrictionTitle"),
							Localization.Get("OnlineRestriction_SetLocalQuestion"), false,
							(bool b) =>
							{
								if (b)
								{
									farm.SetPlayMode(PlayMode.Local);

									PlayFarm(farm);
								}
							});
					}
				});

				return;
			}
		}

		// The setup must be set and the game started before GetGameData can return the data that
		// receives the farm and avatar.
		GameManager.SetSetup(new FarmWithFriendsGameSetup(GameUtils.Mode.GameManager.MainPlayerIndex.Value));

		GameManager.StartGame();

		FarmWithFriendsModeData data = GameManager.GetGameData<FarmWithFriendsModeData>();
		data.SetFarm(farm, FarmManager.Instance.Avatar);

		if (farm.PlayMode != PlayMode.Local)
		{
			GameObject go = PanelManager.Instance.Push("UI/Menu/NetworkStatus");
			// Public farms create a public game and any other non-local mode creates a private
			// one.
			go.GetComponent<NetworkMenuScript>().SetMode(farm.PlayMode == PlayMode.Public ? NetworkMenuScript.Mode.CreatePublicGame : NetworkMenuScript.Mode.CreatePrivateGame);
		}
		else
		{
			// Local play prepares the next round and its stage, then loads the Stage section
			// behind the loading panel.
			GameManager.PrepareNextRound();

			Logic.Mode.FarmWithFriendsGameRound gameRound = GameManager.GetCurrentRound<Logic.Mode.FarmWithFriendsGameRound>();
			gameRound.PrepareStage();

			StageLoader.LoadSection = StageLoader.Sections.Stage;
			PanelManager.Instance.Push("UI/Menu/Loading");
		}
	}

	void OnExitDialog(bool ok)
	{
		// Confirming the exit dialog quits the application; declining does nothing.
		if (ok)
		{
			Debug.Log("Exiting game");
			Application.Quit();
		}
	}
}
