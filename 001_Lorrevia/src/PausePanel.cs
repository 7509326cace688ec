using Lorrevia.Utils;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The in-game pause menu (UI/Game/Pause, pushed by LocalPlayerScript.Pause). Back resumes the
/// player; it leaves the farm after a confirmation, and starts photo mode or, while it runs, ends it.
/// Opened in photo mode, it shows over a hidden UI, and resuming puts the UI back as ShowHUD says.
/// </summary>
public class PausePanel : MilkPanel
{
	public override void Awake()
	{
		bool photoMode = StageScript.Instance.PhotoMode;
		gameObject.GetComponentInChildWithSuffix<Button>("PhotoMode").gameObject.SetActive(!photoMode);
		gameObject.GetComponentInChildWithSuffix<Button>("EndPhotoMode").gameObject.SetActive(photoMode);
		PanelManager.Instance.UICamera.enabled |= photoMode;
		base.Awake();
	}

	public override void ActionBack()
	{
		base.ActionBack();
		// Resumed at the end of the frame, on the stage (this panel is gone by then), so the input
		// that closed the pause does not also reach the player.
		StageScript.Instance.StartCoroutine(Coroutines.DelayUntilEndOfFrame(() => StageScript.Instance.Resume()));
		if (StageScript.Instance.PhotoMode)
		{
			PanelManager.Instance.UICamera.enabled = StageScript.Instance.PhotoModeBehaviour.ShowHUD;
		}
	}

	public void ActionLeaveFarm()
	{
		PanelManager.Instance.ShowDialog(Localization.Get("LeaveFarm"), Localization.Get("LeaveFarmConfirm"), true, delegate (bool yes)
		{
			if (yes)
			{
				StageScript.Instance.ExitGame();
			}
		});
	}

	public void ActionPhotoMode()
	{
		ActionBack();
		new GameObject("PhotoMode").AddComponent<PhotoMode>();
	}

	public void ActionEndPhotoMode()
	{
		ActionBack();
		Destroy(StageScript.Instance.PhotoModeBehaviour.gameObject);
	}
}
