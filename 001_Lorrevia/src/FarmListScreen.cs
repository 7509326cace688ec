/*
 * Lists the saved farms as generated buttons and lets the player play, inspect or create one. Each
 * time the panel becomes interactable, a coroutine clears the button container and builds one
 * button per FarmManager farm, filling labels for name, visibility, time since last save, money
 * and level. It then refocuses the last used entry and hands the buttons to the centering helper.
 * Clicking a button plays its farm, and focusing a button marks its farm for the details screen.
 * Creating a farm starts a fresh rebuild.
 */
using System;
using System.Collections;
using System.Text;
using Lorrevia.GameUtils.Mode;
using Logic.Mode;
using Lorrevia;
using Lorrevia.Game;
using Lorrevia.Utils;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class FarmListScreen : MilkPanel
{
	public GameObject ButtonPrefab;
	public GameObject DetailsButton;

	private GameObject buttonDelete;
	private Transform buttonRoot;
	private UICenterOnSelected centerOnSelectedRef;
	/// <summary>
	/// Index of the button last clicked or focused. A rebuild reuses it to restore focus, clamping
	/// it to the current farm count.
	/// </summary>
	private int lastSelectIndex;

	/// <summary>
	/// The focused farm. ActionDetails opens the details panel for it and does nothing while it is
	/// null.
	/// </summary>
	private LocalFarmHeader selected;

	public override void Awake()
	{
		base.Awake();

		centerOnSelectedRef = GetComponentInChildren<UICenterOnSelected>();
		buttonRoot = centerOnSelectedRef.gameObject.GetChild("Content").transform;
		buttonDelete = base.gameObject.GetChildWithSuffix("Delete");

		// Makes sure a FarmManager exists, for player one, before any rebuild reads its farm list.
		if (FarmManager.Instance == null)
		{
			FarmManager.Initialize(PlayerIndex.One);
		}
	}

	protected override void OnInteractable(bool value)
	{
		if (value)
		{
			// Stopping running coroutines first keeps only one rebuild alive if the panel becomes
			// interactable again mid-rebuild.
			StopAllCoroutines();
			StartCoroutine(updateButtons(lastSelectIndex));
		}
	}

	private IEnumerator updateButtons(int selectIndex = 0)
	{
		// The rebuild runs over later frames rather than inside the call that started it.
		yield return null;
		buttonRoot.gameObject.DestroyChildren(false);
		yield return null;

		if (FarmManager.Instance != null)
		{
			// Keeps the saved index inside the list. For example, index 5 with three farms becomes
			// 2.
			selectIndex = Mathf.Clamp(selectIndex, 0, FarmManager.Instance.Farms.Count - 1);

			var farms = FarmManager.Instance.Farms;
			if (buttonDelete != null)
			{
				buttonDelete.SetActive(farms.Count > 0);
			}
			if (farms.Count > 0)
			{
				for (int i = 0; i < FarmManager.Instance.Farms.Count; i++)
				{
					LocalFarmHeader farm = FarmManager.Instance.Farms[i];
					setButton(i, farm);
				}

				// Focus goes to the child at selectIndex, which matches farm order because
				// setButton appends buttons in list order.
				EventSystem.current.SetSelectedGameObject(buttonRoot.GetChild(selectIndex).gameObject);

				Button[] buttons = new Button[buttonRoot.childCount];
				for (int i = 0; i < buttons.Length; i++)
				{
					buttons[i] = buttonRoot.GetChild(i).GetComponent<Button>();
				}
				centerOnSelectedRef.SetWidgets(buttons);
			}
			DetailsButton.gameObject.SetActive(farms.Count > 0);
		}
	}

	private void selectFarm(LocalFarmHeader farm)
	{
		selected = farm;
	}

	private void setButton(int index, LocalFarmHeader farm)
	{
		GameObject buttonGo = Instantiate(ButtonPrefab, buttonRoot);

		TextMeshProUGUI label = buttonGo.GetComponentInChildrenWithSuffix<TextMeshProUGUI>("Name");
		label.text = farm.Name;

		StringBuilder sb = new StringBuilder();
		// Any PlayMode value not listed here falls into the Local case.
		switch (farm.PlayMode)
		{
			default:
			case PlayMode.Local:
				sb.Append(Localization.GetSnippet("{Local}"));
				sb.Append(Localization.Get("VisibilityLocal"));
				break;
			case PlayMode.Private:
				sb.Append(Localization.GetSnippet("{Private}"));
				sb.Append(Localization.Get("VisibilityPrivate"));
				break;
			case PlayMode.Public:
				sb.Append(Localization.GetSnippet("{Public}"));
				sb.Append(Localization.Get("VisibilityPublic"));
				break;
		}
		label = buttonGo.GetComponentInChildrenWithSuffix<TextMeshProUGUI>("Visibility");
		label.SetText(sb);
		// Setting Length to zero lets the same builder serve the next label.
		sb.Length = 0;

		DateTime now = PlatformInterface.Instance.CurrentTime;
		TimeSpan lastTimePlayed = now - farm.LastSave;

		uint seconds;
		// A last save later than the platform clock counts as zero seconds. For example, 89.6
		// seconds rounds to 90 and is formatted, while zero shows '--' plus a clock snippet.
		if (lastTimePlayed.TotalSeconds < 0)
		{
			seconds = 0;
		}
		else
		{
			seconds = (uint)Mathf.RoundToInt((float)lastTimePlayed.TotalSeconds);
		}
		if (seconds > 0)
		{
			FarmHelper.FormatTime(seconds, sb, false);
		}
		else
		{
			sb.Append("--");
			sb.Append(Localization.GetSnippet("{Clock}"));
		}

		label = buttonGo.GetComponentInChildrenWithSuffix<TextMeshProUGUI>("Time");
		label.SetText(sb);
		sb.Length = 0;

		farm.Money.ToString(sb, false);
		label = buttonGo.GetComponentInChildrenWithSuffix<TextMeshProUGUI>("Money");
		label.SetText(sb);
		sb.Length = 0;

		sb.Append(Localization.GetSnippet("{Level}"));
		sb.Append(farm.Level.ToString());
		label = buttonGo.GetComponentInChildrenWithSuffix<TextMeshProUGUI>("Level");
		label.SetText(sb);

		Button button = buttonGo.GetComponent<Button>();
		// index and farm are this call's parameters, so each button's handlers keep their own farm
		// and position.
		button.onClick.AddListener(() =>
		{
			lastSelectIndex = index;
			loadFarm(farm);
		});
		UISelectionNotifier selectionNotifier = button.gameObject.AddComponent<UISelectionNotifier>();
		selectionNotifier.OnSelection += () =>
		{
			lastSelectIndex = index;
			selectFarm(farm);
		};
	}

	public static string GetRandomFarmName()
	{
		// Adding one shifts the drawn number, so a draw of 0 picks FarmNameTemplate1. The chosen
		// name is then formatted into the template.
		string template = Localization.Get("FarmNameTemplate" + (GameMath.Random.Next(0, 8) + 1));
		string name = Localization.Get("FarmName" + (GameMath.Random.Next(0, 27) + 1));
		return string.Format(template, name);
	}

	public void ActionCreate()
	{
		CreateFarm(farmCreated);
	}

	private void farmCreated(bool success, LocalFarmHeader createdCallback)
	{
		if (success)
		{
			StopAllCoroutines();
			// A successful create resets focus to the first button and rebuilds the list.
			lastSelectIndex = 0;
			StartCoroutine(updateButtons(0));
		}
		else
		{
			PanelManager.Instance.ShowMessageBox(Localization.Get("CreateFarmErrorTitle"), Localization.Get("CreateFarmErrorBody"));
		}
	}

	public static void CreateFarm(Action<bool, LocalFarmHeader> createdCallback)
	{
		string randomName = FarmListScreen.GetRandomFarmName();
		// The lambda carries the caller's callback into createFarm. Either the platform input or,
		// after Error, the in-game input calls it with the entered name.
		PlatformInterface.TextInputResult onDone = (bool confirm, PlayerIndex player, string text) => createFarm(confirm, player, text, createdCallback);
		InputResult inputShown = PlatformInterface.Instance.ShowTextInput(GameManager.MainPlayerIndex.Value, Localization.Get("CreateFarmTitle"), Localization.Get("FarmNameBody"), randomName, onDone, 40u);
		if (inputShown == InputResult.Error)
		{
			PanelManager.Instance.ShowTextInput(Localization.Get("CreateFarmTitle"), Localization.Get("FarmNameBody"), randomName, onDone);
		}
	}

	public void ActionDetails()
	{
		if (selected == null)
		{
			return;
		}
		var screen = PanelManager.Instance.Push("UI/Menu/FarmDetails");
		var detailsScreen = screen.GetComponent<FarmDetailsScreen>();
		detailsScreen.SetFarm(selected);
	}

	private void loadFarm(LocalFarmHeader farm)
	{
		if (farm == null)
		{
			return;
		}
		MainScreen.PlayFarm(farm);
	}

	private static void createFarm(bool confirm, PlayerIndex player, string text, Action<bool, LocalFarmHeader> farmCreatedCallback)
	{
		// A cancelled input or a missing FarmManager returns without calling the callback, so
		// neither a rebuild nor the error box follows.
		if (!confirm || FarmManager.Instance == null)
		{
			return;
		}
		LocalFarmHeader farm;
		if (FarmManager.Instance.CreateFarm(text, out farm))
		{
			farmCreatedCallback(true, farm);
		}
		else
		{
			farmCreatedCallback(false, null);
		}
	}
}
