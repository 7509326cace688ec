/*
 * Waits until both the game config and the farm manager are initialized, then leaves the loading
 * screen once. A pending game invite takes precedence over a party invite. The invite is acted on
 * only when it belongs to the main player and that player may use online sessions. Otherwise it is
 * cleared, and every path except a joined game invite ends on the main menu.
 */
using Logic.Mode;
using TMPro;
using Lorrevia.Game.Audio;
using Lorrevia.GameUtils.Mode;
using Lorrevia.Utils;
using Lorrevia.UI;
using UnityEngine;

using ISignedInGamer = Lorrevia.Game.ISignedInGamer;
using PlatformInterface = Lorrevia.Game.PlatformInterface;

public class LoadingPlayerScript : MilkPanel
{
    /// <summary>
    /// Makes Continue run only once, even though Update keeps polling.
    /// </summary>
    bool switched;

    // Update is called once per frame
    public override void Update()
    {
        if (!switched)
        {
            if (Config.GameConfig.Initialized && FarmManager.Instance.Initialized)
            {
                switched = true;
                Continue();
            }
        }
    }

    void Continue()
    {
        if (GameInit.Instance.InviteAccepted != null)
        {
            // An invite for a different local player is dropped.
            if (GameManager.MainPlayerIndex == GameInit.Instance.InviteAccepted.Gamer.PlayerIndex)
            {
                ISignedInGamer gamer = PlatformInterface.Instance.GetGamer(GameManager.MainPlayerIndex.Value);

                // A null gamer counts as allowed.
                if (gamer != null && !gamer.AllowOnlineSessions)
                {
                    GameInit.Instance.ShowOnlineRestrictionMessage(GameManager.MainPlayerIndex.Value);
                    GameInit.Instance.ClearInviteAccepted();
                }
                else
                {
                    // Joining a game invite returns before the main menu switch below.
                    GameInit.Instance.JoinInvited();
                    return;
                }
            }
            else
            {
                GameInit.Instance.ClearInviteAccepted();
            }

            PanelManager.Instance.Switch("UI/Menu/MainMenu", true);
        }
        else if (GameInit.Instance.InvitePartyAccepted != null)
        {
            if (GameManager.MainPlayerIndex == GameInit.Instance.InvitePartyAccepted.Gamer.PlayerIndex)
            {
                ISignedInGamer gamer = PlatformInterface.Instance.GetGamer(GameManager.MainPlayerIndex.Value);

                if (gamer != null && !gamer.AllowOnlineSessions)
                {
                    GameInit.Instance.ShowOnlineRestrictionMessage(GameManager.MainPlayerIndex.Value);
                    GameInit.Instance.ClearInvitePartyAccepted();
                }
                else
                {
                    // Unlike a game invite, a joined party invite still falls through to the main
                    // menu switch.
                    GameInit.Instance.JoinPartyInvited();
                }
            }
            else
            {
                GameInit.Instance.ClearInvitePartyAccepted();
            }

            PanelManager.Instance.Switch("UI/Menu/MainMenu", true);
        }
        else
        {
            PanelManager.Instance.Switch("UI/Menu/MainMenu", true);
        }
    }
}
