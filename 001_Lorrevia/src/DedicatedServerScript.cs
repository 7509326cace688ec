/*
 * Starts a headless dedicated session. It detaches player one from any gamepad, waits for a
 * storage device, initializes config and farm management, then opens the farm slot chosen on the
 * command line.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Logic.Mode;
using Lorrevia;
using Lorrevia.Game;
using Lorrevia.Game.Storage;
using Lorrevia.GameUtils.Mode;
using Lorrevia.Input;
using Lorrevia.Utils;

internal class DedicatedServerScript : MilkPanel
{
	public override void Awake()
	{
		base.Awake();
		PlayerIndex playerIndex = PlayerIndex.One;
		var signedInGamer = PlatformInterface.Instance.GetGamer(playerIndex);
		signedInGamer.SetMainGamepad(GamepadIndex.Invalid);
		if (!StorageManager.Instance.PlayerStorageDeviceReady(playerIndex))
		{
			// If the storage prompt returns a null device, the callback does nothing and the
			// session never starts.
			StorageManager.Instance.AskForStorageDevice(playerIndex, delegate (IStorageDevice device, PlayerIndex playerIdx)
			{
				if (device != null)
				{
					StartCoroutine(StartDedicated(device.Gamer));
				}
			});
		}
		else
		{
			StartCoroutine(StartDedicated(signedInGamer));
		}
	}
	private IEnumerator StartDedicated(ISignedInGamer gamer)
	{
		GameManager.Clear();
		GameManager.SetMainPlayer(gamer.PlayerIndex);
		InputManager.SetIndex(GamepadIndex.Invalid);
		ControllerBindsText.RefreshIfNeeded();
		Config.GameConfig.InitInstance(gamer.PlayerIndex);
		FarmManager.Initialize(gamer.PlayerIndex);
		// Config and FarmManager finish initializing over later frames, so the coroutine polls
		// each frame until both report ready.
		while (!Config.GameConfig.Initialized || !FarmManager.Instance.Initialized)
		{
			yield return null;
		}
		if (FarmManager.Instance == null)
		{
			FarmManager.Initialize(gamer.PlayerIndex);
		}
		int farmSlot = 0;
		var args = new List<string>(Environment.GetCommandLineArgs());
		// "-slot N" picks the farm slot, so -slot 2 opens slot 2. Without the flag, or with
		// nothing after it, slot 0 is used.
		int slotArgIndex = args.IndexOf("-slot");
		if (slotArgIndex != -1 && args.Count > slotArgIndex + 1)
		{
			farmSlot = GameMath.ParseInt(args[slotArgIndex + 1]);
		}
		LocalFarmHeader farm = FarmManager.Instance.GetOrCreateFarm(farmSlot);
		MainScreen.PlayFarm(farm);
	}
}
