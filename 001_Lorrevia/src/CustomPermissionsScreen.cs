/*
 * Shows one button per user holding custom permissions on a locally hosted farm, with gamertag,
 * avatar and permission level; clicking a button opens the player details panel for that user.
 * Whenever the panel becomes interactable, the list is rebuilt in a coroutine. The index of the
 * last row clicked or selected is kept, so the rebuilt list reselects the same row.
 */
using System.Collections;
using Lorrevia.Utils;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

class CustomPermissionsScreen : MilkPanel
{
    public GameObject ButtonPrefab;

    Transform buttonRoot;

    UICenterOnSelected centerOnSelectedRef;

    int lastSelectIndex = 0;
    Lorrevia.Game.IGamer selected;

    public override void Awake()
    {
        base.Awake();

        centerOnSelectedRef = GetComponentInChildren<UICenterOnSelected>();
        buttonRoot = centerOnSelectedRef.gameObject.GetChild("Content").transform;
    }

    protected override void OnInteractable(bool value)
    {
        if (value)
        {
            StopAllCoroutines();
            StartCoroutine(updateButtons(lastSelectIndex));
        }
    }

    /// <summary>
    /// Waits a frame, clears the old buttons, then waits again: Unity destroys objects at the end
    /// of the frame, so without the second wait childCount and GetChild would still see the old
    /// buttons.
    /// </summary>
    private IEnumerator updateButtons(int selectIndex = 0)
    {
        yield return null;

        buttonRoot.gameObject.DestroyChildren();
        yield return null;

        if (StageScript.Instance != null && StageScript.Instance.FarmData.IsLocal)
        {
            var list = new System.Collections.Generic.List<Logic.Mode.LocalFarmHeader.UserPermission>();
            foreach (var item in StageScript.Instance.FarmData.LocalFarmHeader.UserPermissions)
            {
                list.Add(item.Value);
            }

            // Keeps the remembered index inside the current list, e.g. 5 with three users becomes
            // 2; an empty list skips the whole block below.
            selectIndex = Mathf.Clamp(selectIndex, 0, list.Count - 1);

            if (list.Count > 0)
            {
                for (int i = 0; i < list.Count; i++)
                {
                    var item = list[i];

                    setButton(i, item);
                }

                EventSystem.current.SetSelectedGameObject(buttonRoot.GetChild(selectIndex).gameObject);

                // Buttons are gathered in child order, which matches list order because setButton
                // instantiates each under buttonRoot in turn.
                var selectable = new Button[buttonRoot.childCount];
                for (int i = 0; i < selectable.Length; i++)
                {
                    selectable[i] = buttonRoot.GetChild(i).GetComponent<Button>();
                }

                centerOnSelectedRef.SetWidgets(selectable);
            }
        }
    }

    private void selectPlayer(Lorrevia.Game.IGamer gamer)
    {
        selected = gamer;
    }

    private void setButton(int index, Logic.Mode.LocalFarmHeader.UserPermission player)
    {
        var gamer = Lorrevia.Game.PlatformInterface.Instance.ReadGamer(Logic.Mode.FarmManager.Instance.PlayerIndex, player.GamerData);

        var button = Instantiate(ButtonPrefab, buttonRoot);

        var nameObj = button.GetChildWithSuffix("Name");
        var nameText = nameObj.GetComponentInChildren<TMPro.TextMeshProUGUI>();
        nameText.text = gamer.Gamertag;

        // The avatar is set only when the texture is a Texture2D; the sprite covers the whole
        // texture with a centred pivot.
        var texture = gamer.GetTexture(Lorrevia.Game.GamerTextureSize.Medium) as Texture2D;
        if (texture != null)
        {
            var avatarImage = button.GetComponentInChildrenWithSuffix<Image>("Avatar");
            avatarImage.sprite = Sprite.Create(
                texture,
                new Rect(0f, 0f, texture.width, texture.height),
                new Vector2(0.5f, 0.5f),
                100f);
        }

        var permsObj = button.GetChildWithSuffix("Permissions");
        var permissionsText = permsObj.GetComponentInChildren<TextMeshProUGUI>();
        // Builds the localization key from the permission's enum name, matching the Permission
        // keys used by FarmSettingsScreen's selectors.
        permissionsText.text = Localization.Get("Permission" + player.Permissions.ToString());

        var mainButton = button.GetComponent<Button>();

        // Each listener captures its own index and gamer, so the remembered row follows both
        // clicks and selection changes.
        mainButton.onClick.AddListener(() =>
        {
            lastSelectIndex = index;
            openPlayer(gamer);
        });

        var notifier = mainButton.gameObject.AddComponent<UISelectionNotifier>();
        notifier.OnSelection += () =>
        {
            lastSelectIndex = index;
            selectPlayer(gamer);
        };
    }

    private void openPlayer(Lorrevia.Game.IGamer player)
    {
        GameObject go = PanelManager.Instance.Push("UI/Game/PlayerDetails");
        var m = go.GetComponent<PlayerDetailsMenu>();
        m.SetPlayer(player);
    }
}
