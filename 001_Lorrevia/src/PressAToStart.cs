/*
 * Runs the title screen: it resets global game, party, config, input and farm state, then waits
 * for a menu button release to choose the main player. A press goes through PressedA, which either
 * opens the platform sign-in or goes straight to GamerPressedA. The sign-in path returns through
 * OnSignedIn. GamerPressedA binds the gamepad and switches to the loading panel. If no storage
 * device is ready, it asks for one and sets interacting, so Update and ActionClick ignore input
 * until OnStorageSelected clears it. PlayerChosen then sets the main player, input indices, config
 * and farm, and logs unlocked DLCs.
 */
using Logic.Mode;
using Lorrevia;
using Lorrevia.Game;
using Lorrevia.Game.DLC;
using Lorrevia.Game.Network;
using Lorrevia.Game.Storage;
using Lorrevia.GameUtils.Mode;
using Lorrevia.Input;
using Lorrevia.Utils;
using System;
using System.Collections.Generic;
using UnityEngine;

public class PressAToStart : MilkPanel
{
    private InviteAcceptedArgs inviteAccepted;
    /// <summary>
    /// True only while the storage device prompt is open. OnStorageSelected resets it whether or
    /// not a device was picked.
    /// </summary>
    private bool interacting = false;

	public override void Start()
	{
        //Clear anything and everything
        GameManager.Clear();
        GameManager.ClearMainPlayer();
        MilkParty.Clear();
        Config.GameConfig.ClearInstance();
        InputManager.ClearIndices();
        FarmManager.ClearInstance();
        
        // Each signed-in gamer loses its main gamepad and presence, so the next press can bind any
        // pad afresh.
        foreach (ISignedInGamer gamer in Lorrevia.Game.PlatformInterface.Instance.Gamers)
        {
            gamer.ClearMainGamepad();
            PlatformInterface.Instance.ClearPresence(gamer.PlayerIndex);
        }

        //Run the base presentable start method
        base.Start();
	}

    public override void Update()
    {
        base.Update();

        //Only while not interacting
        if(interacting == false)
        {
            //Detect gamer selection
            ButtonInputState buttonState = InputManager.Instance.MenuGroup.GetInputState<ButtonInputState>(0);
            // Only a release on menu input slot 0 counts, and the pad that released it becomes the
            // candidate player.
            if (buttonState.Released)
            {
                PressedA(buttonState.WhoReleased.Gamepad, false);
            }
        }
    }

    /// <summary>
    /// Do something when the A button was pressed
    /// </summary>
    public void PressedA(GamepadIndex whoPressed, bool forceShowSignIn)
    {
        UIButtonSound button = GetComponentInChildren<UIButtonSound>();
        // Plays the submit feedback of a child UIButtonSound if there is one; null is passed as
        // the event data.
        if(button != null)
            button.OnSubmit(null);

        //Log that A was pressed
        Debug.Log("Press A to Start pressed by gamepad " + whoPressed);

        ISignedInGamer gamer = PlatformInterface.Instance.GetGamer(whoPressed);
        // A pad with no signed-in gamer, or a forced request, opens the platform sign-in.
        // OnSignedIn continues the flow once sign-in finishes.
        if (gamer == null || forceShowSignIn)
        {
            PlatformInterface.Instance.ShowSignIn(whoPressed, false, OnSignedIn);
        }
        else
        {
            GamerPressedA(gamer, whoPressed);
        }
    }

    /// <summary>
    /// Used with UI buttons to detect transitioning
    /// </summary>
    public void ActionClick()
    {
        //Don't run if interacting
        if (interacting)
            return;

        //Detect gamer selection
        ButtonInputState buttonState = InputManager.Instance.MenuGroup.GetInputState<ButtonInputState>(0);
        if (buttonState.Released)
        {
            PressedA(buttonState.WhoReleased.Gamepad, false);
        }
        else
        {
            // With no released button, such as a pointer click on the UI button, GamepadIndex.None
            // is passed. PlayerChosen treats that as keyboard control.
            PressedA(GamepadIndex.None, false);
        }
    }

    private void GamerPressedA(ISignedInGamer gamer, GamepadIndex gamepad)
    {
        // Bound before the storage check so that PlayerChosen can read gamer.MainGamepad on either
        // path.
        gamer.SetMainGamepad(gamepad);

        //Push the loading player screen
        PanelManager.Instance.Switch("UI/Menu/LoadingPlayer");

        //We don't have storage
        if (!StorageManager.Instance.PlayerStorageDeviceReady(gamer.PlayerIndex))
        {
            Debug.Log("Storage is not ready, asking for storage");
            interacting = true;
            // OnStorageSelected is the continuation; PlayerChosen runs there, and only if a device
            // comes back.
            StorageManager.Instance.AskForStorageDevice(gamer.PlayerIndex, OnStorageSelected);
        }
        //We have storage, go immediately
        else
        {
            PlayerChosen(gamer);
        }
    }

    private void OnSignedIn(ISignedInGamer gamer, GamepadIndex gamepadIndex)
    {
        if (gamer != null)
        {
            Debug.Log("Gamer signed in: " + gamepadIndex);

            // Errors in the continued flow are logged instead of being thrown back into the
            // sign-in callback.
            try
            {
                GamerPressedA(gamer, gamepadIndex);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }
        else
        {
            Debug.Log("Sign in cancelled");
        }
    }

    private void PlayerChosen(ISignedInGamer gamer)
    {
        Debug.Log("Choosing main player: " + gamer.Gamertag + " - PlayerIndex " + gamer.PlayerIndex);

        //Clear the game instance and set a new instance
        GameManager.Clear();
        GameManager.SetMainPlayer(gamer.PlayerIndex);

        //Set the gamepad index
        if(gamer.MainGamepad != null)
        {
            // Example: a controller main pad gives [that pad, None], so the keyboard can also
            // play. A main pad of None gives just [None].
            List<GamepadIndex> gamepads = new List<GamepadIndex>();
            gamepads.Add(gamer.MainGamepad.Value);

            //If not using the keyboard, also allow that to control the game
            if(gamer.MainGamepad.Value != GamepadIndex.None)
            {
                gamepads.Add(GamepadIndex.None);
            }

            InputManager.SetIndices(gamepads);

            //Set the binds
            ControllerBindsText.RefreshIfNeeded();
        }
        
        //Init the player configs
        Config.GameConfig.InitInstance(gamer.PlayerIndex);
        FarmManager.Initialize(gamer.PlayerIndex);

        //Log our DLCs
        LogDLCs(gamer);
    }

    private void LogDLCs(ISignedInGamer gamer)
    {
        string unlockedDLCs = string.Empty;

        // Builds a comma-separated list. For example, unlocked keys A and B give "A, B, " with a
        // trailing separator.
        foreach (KeyValuePair<string, Lorrevia.Game.DLC.DLC> kvp in Lorrevia.Game.DLC.DLCManager.Instance.DLCs)
        {
            if (kvp.Value.IsUnlocked(gamer.PlayerIndex))
            {
                unlockedDLCs = unlockedDLCs + kvp.Key + ", ";
            }
        }

        // Empty means no DLC reported as unlocked for this player.
        if (string.IsNullOrEmpty(unlockedDLCs))
        {
            unlockedDLCs = "None";
        }

        Debug.Log("Unlocked DLCs: " + unlockedDLCs);
    }

    private void OnStorageSelected(IStorageDevice device, PlayerIndex who)
    {
        interacting = false;
        // A null device means the prompt was cancelled. Input is accepted again, but no player is
        // chosen.
        if (device != null)
        {
            Debug.Log("Storage device selected.");

            //Go to the game
            PlayerChosen(device.Gamer);
        }
        else
        {
            Debug.Log("No device selected.");
        }
    }
}
