using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using Logic.Mode;
using Lorrevia.Game;
using Lorrevia.Game.Network;
using Lorrevia.GameUtils.Mode;
using Lorrevia.Utils;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// The online farm search screen: lists the sessions found for its parameters, one button each, and
/// joins the picked one; FindFarmsFilterScreen edits its parameters.
/// </summary>
public class FindFarmsScreen : MilkPanel
{
	public struct FindParameters
	{
		public enum SearchFilters
		{
			All,
			Friends,
			Favorites,
			Recent
		}

		public enum SortModes
		{
			Ping,
			Players,
			Level,
			Name
		}

		public PlayerPermissions MinimumPermissions;
		public SearchFilters SearchFilter;
		public SortModes SortMode;
	}

	public GameObject ButtonPrefab;

	private Transform buttonRoot;
	private UICenterOnSelected centerOnSelectedRef;
	private FindParameters findParameters;

	public override void Awake()
	{
		base.Awake();

		centerOnSelectedRef = GetComponentInChildren<UICenterOnSelected>();
		buttonRoot = centerOnSelectedRef.gameObject.GetChild("Content").transform;
	}

	public override void Start()
	{
		base.Start();
		search();
	}

	/// <summary>
	/// The filter screen edits a copy of the parameters; back from it, the search runs again with
	/// the edited ones.
	/// </summary>
	public void ActionFilter()
	{
		GameObject go = PanelManager.Instance.Push("UI/Menu/FindFarmsFilter");
		FindFarmsFilterScreen filter = go.GetComponent<FindFarmsFilterScreen>();
		filter.FindParameters = findParameters;
		filter.OnBack += () =>
		{
			findParameters = filter.FindParameters;
			search();
		};
	}

	private void search()
	{
		StopAllCoroutines();
		StartCoroutine(updateButtons());
	}

	private IEnumerator updateButtons()
	{
		// Waits a frame before and after clearing, so the destroyed buttons are gone before the new
		// ones are added.
		yield return null;
		buttonRoot.gameObject.DestroyChildren();
		yield return null;

		List<ISignedInGamer> players = new List<ISignedInGamer>();
		players.Add(PlatformInterface.Instance.GetGamer(GameManager.MainPlayerIndex.Value));

		// Only farms that give visitors at least the chosen permissions are found.
		SessionFindProperties properties = new SessionFindProperties();
		properties[(int)SessionProperties.PublicPermissions] = new FindCondition(FindCondition.Conditions.GreaterOrEqual, (int)findParameters.MinimumPermissions);

		Future<IAvailableSessionCollection> found = new Future<IAvailableSessionCollection>();
		switch (findParameters.SearchFilter)
		{
		case FindParameters.SearchFilters.All:
		default:
			yield return NetworkInterface.Instance.Find(SessionType.Multiplayer, SearchRange.Far, players, properties, found);
			break;
		case FindParameters.SearchFilters.Friends:
			yield return NetworkInterface.Instance.FindFriends(players, properties, found);
			break;
		case FindParameters.SearchFilters.Favorites:
			yield return NetworkInterface.Instance.FindUsers(players, properties, FarmManager.Instance.FavoriteUniqueIds, found);
			break;
		case FindParameters.SearchFilters.Recent:
			yield return NetworkInterface.Instance.FindUsers(players, properties, FarmManager.Instance.RecentPlayers, found);
			break;
		}

		List<IAvailableSession> sessions = new List<IAvailableSession>(found.Value);
		sessions.Sort(compareSessions);
		for (int i = 0; i < sessions.Count; i++)
		{
			setButton(sessions[i]);
		}

		if (sessions.Count > 0)
		{
			EventSystem.current.SetSelectedGameObject(buttonRoot.GetChild(0).gameObject);

			Button[] buttons = new Button[buttonRoot.childCount];
			for (int i = 0; i < buttons.Length; i++)
			{
				buttons[i] = buttonRoot.GetChild(i).GetComponent<Button>();
			}
			centerOnSelectedRef.SetWidgets(buttons);
		}
	}

	/// <summary>
	/// Ping: lowest roundtrip first; Players: NetworkMenuScript's order (fuller first, then lower
	/// ping); Level: highest first; Name: the host's name, alphabetically.
	/// </summary>
	private int compareSessions(IAvailableSession s1, IAvailableSession s2)
	{
		switch (findParameters.SortMode)
		{
		case FindParameters.SortModes.Players:
			return NetworkMenuScript.CompareSessions(s1, s2);
		case FindParameters.SortModes.Level:
			return getLevel(s2).CompareTo(getLevel(s1));
		case FindParameters.SortModes.Name:
			return string.Compare(s1.HostGamertag, s2.HostGamertag, StringComparison.CurrentCultureIgnoreCase);
		default:
			return getRoundtrip(s1).CompareTo(getRoundtrip(s2));
		}
	}

	/// <summary>
	/// An unknown roundtrip counts as 0.5 s, as in NetworkMenuScript.CompareSessions.
	/// </summary>
	private static float getRoundtrip(IAvailableSession session)
	{
		return session.IsAverageRoundtripTimeAvailable ? session.AverageRoundtripTime : 0.5f;
	}

	private static uint getLevel(IAvailableSession session)
	{
		uint level;
		float progress;
		FarmHelper.DecodeExperience(session.SessionProperties[(int)SessionProperties.Level].GetValueOrDefault(), out level, out progress);
		return level;
	}

	private static long getMoney(IAvailableSession session, SessionProperties property)
	{
		return FarmMoney.FromReducedInt(session.SessionProperties[(int)property].GetValueOrDefault());
	}

	private void setButton(IAvailableSession session)
	{
		GameObject buttonGo = Instantiate(ButtonPrefab, buttonRoot);

		TextMeshProUGUI label = buttonGo.GetComponentInChildrenWithSuffix<TextMeshProUGUI>("Name");
		label.text = session.HostGamertag;

		StringBuilder sb = new StringBuilder();
		sb.Append(Localization.GetSnippet("{Level}"));
		sb.Append(getLevel(session).ToString());
		label = buttonGo.GetComponentInChildrenWithSuffix<TextMeshProUGUI>("Level");
		label.SetText(sb);
		sb.Length = 0;

		sb.Append(session.CurrentGamerCount);
		sb.Append('/');
		sb.Append(session.CurrentGamerCount + session.OpenPublicGamerSlots);
		label = buttonGo.GetComponentInChildrenWithSuffix<TextMeshProUGUI>("Players");
		label.SetText(sb);
		sb.Length = 0;

		// Without a finished ping the latency shows as "--".
		if (session.IsAverageRoundtripTimeAvailable)
		{
			int ping = Mathf.RoundToInt(session.AverageRoundtripTime * 1000f);
			sb.Append(FarmHelper.GetPingSnippet(ping));
			sb.Append(ping);
		}
		else
		{
			sb.Append("--");
		}
		label = buttonGo.GetComponentInChildrenWithSuffix<TextMeshProUGUI>("Ping");
		label.SetText(sb);
		sb.Length = 0;

		FarmMoney money = new FarmMoney(getMoney(session, SessionProperties.Money1), getMoney(session, SessionProperties.Money2), getMoney(session, SessionProperties.Money3));
		money.ToString(sb, false);
		label = buttonGo.GetComponentInChildrenWithSuffix<TextMeshProUGUI>("Money");
		label.SetText(sb);

		Button button = buttonGo.GetComponent<Button>();
		button.onClick.AddListener(() => joinSession(session));
	}

	/// <summary>
	/// Sets up the game as an accepted invite does, then NetworkStatus joins the session.
	/// </summary>
	private void joinSession(IAvailableSession session)
	{
		GameManager.SetSetup(new FarmWithFriendsGameSetup(GameManager.MainPlayerIndex.Value));
		GameManager.StartGame();

		GameObject go = PanelManager.Instance.Push("UI/Menu/NetworkStatus");
		go.GetComponent<NetworkMenuScript>().SetJoinGame(session);
	}
}
