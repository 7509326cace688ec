/*
 * Farm settings panel with friend and guest permission selectors, buttons that open the recent
 * players, custom permissions and welcome message panels, and an action that empties the farm.
 * Awake fills the selectors and hides controls that do not apply. Start loads the current
 * permission levels from the farm header, and ActionBack writes changed levels back when online.
 * Each selector index is cast straight to PlayerPermissions, so option order must follow that
 * enum.
 */
using System.Collections.Generic;
using Lorrevia.Utils;
using UnityEngine;
using UnityEngine.UI;

public class FarmSettingsScreen : MilkPanel
{
    private MilkUISelector friendPermissionsSelector;
    private MilkUISelector guestPermissionsSelector;

    public override void Awake()
    {
        // Friends can get any of six levels and guests only the first four, up to Plant; the order
        // here defines the values cast in Save.
        var friendList = new List<string>();
        friendList.Add(Localization.Get("PermissionNone"));
        friendList.Add(Localization.Get("PermissionHarvest"));
        friendList.Add(Localization.Get("PermissionQuests"));
        friendList.Add(Localization.Get("PermissionPlant"));
        friendList.Add(Localization.Get("PermissionBuild"));
        friendList.Add(Localization.Get("PermissionFull"));

        var guestList = new List<string>();
        guestList.Add(Localization.Get("PermissionNone"));
        guestList.Add(Localization.Get("PermissionHarvest"));
        guestList.Add(Localization.Get("PermissionQuests"));
        guestList.Add(Localization.Get("PermissionPlant"));

        guestPermissionsSelector = gameObject.GetComponentInChildWithSuffix<MilkUISelector>("GuestPermissions");
        guestPermissionsSelector.Options = guestList;
        friendPermissionsSelector = gameObject.GetComponentInChildWithSuffix<MilkUISelector>("FriendPermissions");
        friendPermissionsSelector.Options = friendList;

        var recentPlayers = gameObject.GetComponentInChildWithSuffix<Button>("RecentPlayers");
        var customPermsButton = gameObject.GetComponentInChildWithSuffix<Button>("CustomPermissions");
        var welcomeMessageButton = gameObject.GetComponentInChildWithSuffix<Button>("WelcomeMessage");

        // Offline, the permission, recent players, custom permissions and welcome message controls
        // are hidden, the starting selection moves to the ClearContents control, and the panel's
        // first child is resized to a height of 250.
        if (!StageScript.Instance.IsOnline)
        {
            guestPermissionsSelector.gameObject.SetActive(false);
            friendPermissionsSelector.gameObject.SetActive(false);
            customPermsButton.gameObject.SetActive(false);
            recentPlayers.gameObject.SetActive(false);
            welcomeMessageButton.gameObject.SetActive(false);
            startSelectedTag = "ClearContents";

            transform.GetChild(0).GetComponent<RectTransform>().SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, 500f / 2);
        }
        else
        {
            // The custom permissions button is hidden only for a local farm with no per-user
            // permissions; recent players is hidden when that list is empty.
            if (StageScript.Instance.FarmData.IsLocal && StageScript.Instance.FarmData.LocalFarmHeader.UserPermissions.Count == 0)
            {
                customPermsButton.gameObject.SetActive(false);
            }

            if (StageScript.Instance.RecentPlayers.Count == 0)
            {
                recentPlayers.gameObject.SetActive(false);
            }

        }
        // base.Awake runs last, after options, visibility and startSelectedTag are set.
        base.Awake();
    }

    public override void Start()
    {
        base.Start();
        // Values are set after base.Start and are read from LocalFarmHeader even offline, when the
        // selectors are hidden.
        guestPermissionsSelector.Value = (int)StageScript.Instance.FarmData.LocalFarmHeader.PublicPermissions;
        friendPermissionsSelector.Value = (int)StageScript.Instance.FarmData.LocalFarmHeader.FriendPermissions;
    }

    public void ActionRecentPlayers()
    {
        PanelManager.Instance.Push("UI/Game/RecentPlayers");
    }

    public void ActionCustomPermissions()
    {
        PanelManager.Instance.Push("UI/Game/CustomPermissions");
    }

    public void ActionWelcomeMessage()
    {
        PanelManager.Instance.Push("UI/Game/EditWelcomeMessage");
    }

    public void ActionEmptyFarm()
    {
        FarmMoney price;
        FailedActionReason message;

        // The first call passes false; if it returns false nothing is shown, otherwise its price
        // fills the warning text.
        if (!StageScript.Instance.FarmData.EmptyFarm(StageScript.Instance.LocalPlayer, false, out price, out message))
        {
            return;
        }

        // Both confirmation dialogs must be accepted; then the empty is sent through NetworkLogic
        // when online and applied locally by calling EmptyFarm again with true.
        PanelManager.Instance.ShowDialog(Localization.Get("Warning"), string.Format(Localization.Get("EmptyFarmWarning"), price.ToString()), true, delegate (bool b)
        {
            if (b)
            {
                PanelManager.Instance.ShowDialog(Localization.Get("Warning"), Localization.Get("EmptyFarmWarning2"), true, delegate (bool b2)
                {
                    if (b2)
                    {
                        if (StageScript.Instance.IsOnline)
                        {
                            StageScript.Instance.NetworkLogic.SendEmptyFarm(StageScript.Instance.LocalPlayer);
                        }

                        StageScript.Instance.FarmData.EmptyFarm(StageScript.Instance.LocalPlayer, true, out price, out message);
                    }
                });
            }
        });
    }

    public override void ActionBack()
    {
        // Offline the selectors are hidden, so there is nothing to save.
        if (StageScript.Instance.IsOnline)
        {
            Save();
        }
        base.ActionBack();
    }

    private void Save()
    {
        // Example: friend selector at index 3 gives PlayerPermissions value 3. The farm is updated
        // and saved only when either level differs from the header.
        var newFriendPerms = (PlayerPermissions)friendPermissionsSelector.Value;
        var newGuestPerms = (PlayerPermissions)guestPermissionsSelector.Value;

        var header = StageScript.Instance.FarmData.LocalFarmHeader;

        if (newFriendPerms != header.FriendPermissions || newGuestPerms != header.PublicPermissions)
        {
            StageScript.Instance.FarmData.SetPermissions(newFriendPerms, newGuestPerms);
            StageScript.Instance.FarmData.Save();
        }
    }
}
