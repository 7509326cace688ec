/*
 * Keeps a list of buttons, one for each player on the stage, and rebuilds it whenever the
 * component is enabled or a player is added or removed. Each rebuild is a coroutine: it waits a
 * frame, destroys the old buttons, waits another frame, then, if the stage is online, creates one
 * button per player and hands them to the centering component. Clicking a button remembers its
 * index and pushes the player details panel for that player's network slot. The stage events are
 * subscribed in OnEnable and unsubscribed in OnDisable.
 */
using Logic;
using Logic.Mode;
using Lorrevia.Utils;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class PlayerListUI : MonoBehaviour {
    public GameObject ButtonPrefab;

    // Cached references
    private GameObject buttonDelete;
    private Transform buttonRoot;
    private UICenterOnSelected centerOnSelectedRef;
    private int lastSelectIndex;

    private PlayerScript selected;

    public void Awake() {
        centerOnSelectedRef = GetComponentInChildren<UICenterOnSelected>();
        buttonRoot = centerOnSelectedRef.gameObject.GetChild("Content", false).transform;
    }

    private void OnEnable() {
        // Stops any rebuild still running, so two coroutines never clear and refill the same root
        // at once.
        StopAllCoroutines();

        // We're in the middle of updating when unloading.
        StartCoroutine(updateButtons(lastSelectIndex));
        StageScript.Instance.OnPlayerRemoved += Instance_OnPlayerRefresh;
        StageScript.Instance.OnPlayerAdded += Instance_OnPlayerRefresh;
    }

    private void OnDisable() {
        // The stage may already be gone while unloading, so the handlers are only removed when an
        // instance still exists.
        if (BaseStageScript.HasInstance) {
            StageScript.Instance.OnPlayerRemoved -= Instance_OnPlayerRefresh;
            StageScript.Instance.OnPlayerAdded -= Instance_OnPlayerRefresh;
        }
    }

    private void Instance_OnPlayerRefresh(PlayerScript obj) {
        StopAllCoroutines();

        // We're in the middle of updating when unloading.
        StartCoroutine(updateButtons(lastSelectIndex));
    }

    private IEnumerator updateButtons(int selectIndex = 0) {
        // Defers clearing to the next frame, so that several refresh triggers in one frame end up
        // as one rebuild.
        yield return null;

        SceneUtils.DestroyChildren(buttonRoot.gameObject);

        yield return null;

        if (BaseStageScript.HasInstance && StageScript.Instance.IsOnline) {
            selectIndex = Mathf.Clamp(selectIndex, 0, FarmManager.Instance.Farms.Count - 1);

            var players = StageScript.Instance.Players;
            // With no players the root stays empty and the centering component is not given a new
            // widget list.
            if (players.Count > 0) {
                for (int i = 0; i < players.Count; i++) {
                    PlayerScript script = players[i];
                    setButton(i, script);
                }

                // Children are read back in order, so widgets[i] is the button made for
                // players[i].
                Button[] widgets = new Button[buttonRoot.childCount];
                for (int i = 0; i < widgets.Length; i++) {
                    widgets[i] = buttonRoot.GetChild(i).GetComponent<Button>();
                }

                centerOnSelectedRef.SetWidgets(widgets);
            }
        }
    }

    private void selectPlayer(PlayerScript player) {
        selected = player;
    }

    private void setButton(int index, PlayerScript player) {
        GameObject go = Instantiate<GameObject>(ButtonPrefab, buttonRoot);
        go.GetComponent<PlayerDetails>().SetPlayer(player);

        Button button = go.GetComponent<Button>();
        // The lambda captures this call's index and player; the stored index is passed to the next
        // rebuild.
        button.onClick.AddListener(() => {
            lastSelectIndex = index;
            openPlayer(player);
        });

        // Update selection
        UISelectionNotifier notifier = button.gameObject.AddComponent<UISelectionNotifier>();
        notifier.OnSelection += () => selectPlayer(player);
    }

    private void openPlayer(PlayerScript player) {
        if (player == null) {
            return;
        }

        GameObject go = PanelManager.Instance.Push("UI/Game/PlayerDetails");
        PlayerDetailsMenu menu = go.GetComponent<PlayerDetailsMenu>();

        // Passes the networked behaviour found by slot, not the PlayerScript, so the details menu
        // uses its overload with mute, kick and ban.
        menu.SetPlayer(MilkNetworkManager.singleton.GetPlayerFromSlot(player.PlayerSlot));
    }
}
