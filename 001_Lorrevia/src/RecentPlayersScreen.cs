/*
 * Shows the recent players as a list of buttons, rebuilt each time the panel becomes interactable.
 * OnInteractable restarts the updateButtons coroutine, which clears the old buttons, makes one per
 * entry with setButton, selects the one at the last remembered index and hands all buttons to the
 * centering component. Each button's click and selection handlers store its index in
 * lastSelectIndex, so the next rebuild reselects it. Clicking also pushes a details panel for that
 * player.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Logic;
using Lorrevia.Game;
using Lorrevia.Utils;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

internal class RecentPlayersScreen : MilkPanel
{
    public GameObject ButtonPrefab;

    private Transform buttonRoot;
    private UICenterOnSelected centerOnSelectedRef;

    private int lastSelectIndex;

    private RecentPlayer selected;

    public override void Awake()
    {
        base.Awake();

        // The buttons live under the "Content" child of the centering component, so later rebuilds
        // depend on this lookup having run.
        centerOnSelectedRef = GetComponentInChildren<UICenterOnSelected>();
        buttonRoot = centerOnSelectedRef.gameObject.GetChild("Content").transform;
    }

    protected override void OnInteractable(bool value)
    {
        if (value)
        {
            // Stopping first keeps an earlier rebuild that is still waiting on a frame from
            // running alongside this one and adding a second set of buttons.
            StopAllCoroutines();
            StartCoroutine(updateButtons(lastSelectIndex));
        }
    }

    private IEnumerator updateButtons(int selectIndex = 0)
    {
        yield return null;
        buttonRoot.gameObject.DestroyChildren();
        // Waiting a frame after the clear gives the removed children time to leave before new
        // buttons are added and childCount is read below.
        yield return null;

        if (StageScript.Instance != null)
        {
            List<RecentPlayer> recents = StageScript.Instance.RecentPlayers;
            // For example, 5 entries and a stored index of 7 give 4. With no entries the clamp
            // gives -1, but the Count check below skips all use of it.
            selectIndex = Mathf.Clamp(selectIndex, 0, recents.Count - 1);
            if (recents.Count > 0)
            {
                for (int i = 0; i < recents.Count; i++)
                {
                    RecentPlayer current = recents[i];
                    setButton(i, current);
                }

                UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(buttonRoot.GetChild(selectIndex).gameObject);

                Button[] buttons = new Button[buttonRoot.childCount];
                for (int i = 0; i < buttons.Length; i++)
                {
                    buttons[i] = buttonRoot.GetChild(i).GetComponent<Button>();
                }

                centerOnSelectedRef.SetWidgets(buttons);
            }
        }
    }
    private void selectPlayer(RecentPlayer gamer)
    {
        selected = gamer;
    }
    private void setButton(int index, RecentPlayer player)
    {
        GameObject btn = Instantiate(ButtonPrefab, buttonRoot);
        TextMeshProUGUI label;

        GameObject root = btn.GetChildWithSuffix("Name");
        label = root.GetComponentInChildren<TextMeshProUGUI>();
        label.text = player.Gamer.Gamertag;

        Texture2D pic = player.Gamer.GetTexture(GamerTextureSize.Medium) as Texture2D;
        if (pic != null)
        {
            var image = btn.GetComponentInChildrenWithSuffix<UnityEngine.UI.Image>("Avatar");
            // The sprite covers the whole texture, with a centred pivot at 100 pixels per unit.
            image.sprite = Sprite.Create(pic, new Rect(0, 0, pic.width, pic.height), new Vector2(0.5f, 0.5f), 100.0f);
        }

        root = btn.GetChildWithSuffix("Date");
        label = root.GetComponentInChildren<TextMeshProUGUI>();

        System.Text.StringBuilder builder = new System.Text.StringBuilder();
        builder.Append(player.JoinTime.ToString(Localization.Get("DateFormat")));
        builder.Append(" ");
        builder.Append(player.JoinTime.ToShortTimeString());

        label.text = builder.ToString();

        root = btn.GetChildWithSuffix("Time");
        label = root.GetComponentInChildren<TextMeshProUGUI>();

        // A player who is still present is timed up to now. Rounding makes 90.6 seconds show as
        // 91.
        DateTime end = player.HasLeft ? player.LeaveTime : DateTime.Now;
        uint seconds = (uint)Mathf.RoundToInt((float)(end - player.JoinTime).TotalSeconds);
        // Resetting the length reuses the builder and drops the date text already taken from it.
        builder.Length = 0;
        FarmHelper.FormatTime(seconds, builder);

        label.text = builder.ToString();

        Button button = btn.GetComponent<Button>();
        // Each call's lambdas capture that call's own index and player, so every button reports
        // its own entry.
        button.onClick.AddListener(() =>
        {
            lastSelectIndex = index;
            openPlayer(player);
        });

        var notifier = button.gameObject.AddComponent<UISelectionNotifier>();
        notifier.OnSelection += () =>
        {
            lastSelectIndex = index;
            selectPlayer(player);
        };
    }
    private void openPlayer(RecentPlayer player)
    {
        var playerDetail = PanelManager.Instance.Push("UI/Game/PlayerDetails");
        PlayerDetailsMenu details = playerDetail.GetComponent<PlayerDetailsMenu>();
        details.SetPlayer(player);
    }
}
