using UnityEngine;

/// <summary>
/// The panel shown while the main player's gamepad is disconnected. Closing it resumes the stage
/// when it paused the stage (WasPaused false: the stage was playing).
/// </summary>
public class GamepadDisconnectedScript : MilkPanel
{
	public bool WasPaused = true;

	public override void ActionBack()
	{
		base.ActionBack();
		if (!WasPaused && BaseStageScript.HasInstance)
		{
			BaseStageScript.Instance.Resume();
		}
	}
}
