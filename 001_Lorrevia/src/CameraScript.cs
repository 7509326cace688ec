/*
 * Aims a third-person camera at the local player, or at the stage object when there is none, and
 * fades a screen blur in and out. Busy-state events turn camera input off, and request blur for
 * every busy state except chat. CheckSmoothBlur keeps at most one fade coroutine tracked, and
 * cancels the previous one before starting another.
 */
using System;
using System.Collections;
using System.Diagnostics.CodeAnalysis;
using Lorrevia.Utils;
using UnityEngine;

public class CameraScript : MonoBehaviour
{
	private MilkThirdPersonCamera tpCam;

	private SuperBlur.SuperBlurBase blur;

	private IEnumerator smoothCoroutine;

	private bool targetBlurEnabled;

	private void Awake()
	{
		tpCam = GetComponent<MilkThirdPersonCamera>();

		StageScript stage = StageScript.Instance;

		if (stage.HasLocalPlayer)
		{
			stage.LocalPlayer.OnBusyStateChanged += this.PlayerScript_OnBusyStateChanged;
			tpCam.Target = stage.Player;
			tpCam.Reset();
		}
		else
		{
			tpCam.Target = stage.gameObject;
			tpCam.Reset();
		}

		blur = GetComponent<SuperBlur.SuperBlurBase>();
		// The blur starts fully faded out.
		blur.interpolation = 0f;
	}

	private void PlayerScript_OnBusyStateChanged(bool isBusy, LocalPlayerScript.BusyStates busyState)
	{
		tpCam.EnableInput = !isBusy;

		bool enableBlur = !tpCam.EnableInput && busyState != LocalPlayerScript.BusyStates.Chat;
		CheckSmoothBlur(enableBlur);
	}

	private void CheckSmoothBlur(bool enableBlur)
	{
		// While a fade is running, blur.enabled still shows the old state, so the fade's target is
		// compared instead.
		bool blurEnabled = (smoothCoroutine != null)? targetBlurEnabled : blur.enabled;

		if (enableBlur != blurEnabled)
		{
			if (smoothCoroutine != null)
			{
				StopCoroutine(smoothCoroutine);
				smoothCoroutine = null;
			}

			smoothCoroutine = SmoothBlur(enableBlur);

			if (gameObject.activeInHierarchy)
			{
				StartCoroutine(smoothCoroutine);
			}
		}
	}

	private IEnumerator SmoothBlur(bool enableBlur)
	{
		targetBlurEnabled = enableBlur;

		float from = blur.interpolation;
		float to = (enableBlur? 1 : 0);

		if (!blur.enabled && enableBlur)
		{
			blur.enabled = true;
		}

		// The last argument is 0.2 times the distance to cover: 0.2 for a full fade, 0.1 for a
		// fade from 0.5 down to 0.
		yield return Coroutines.LerpValue(from,
		                                  to,
		                                  (f) => blur.interpolation = f,
		                                  Coroutines.LerpType.SmoothStep,
		                                  0.2f * Math.Abs(to - from));

		blur.enabled = enableBlur;

		smoothCoroutine = null;
	}

	/// <summary>
	/// Leaving photo mode brings the blur back if camera input is off. Entering photo mode forces
	/// the blur out.
	/// </summary>
	public void SetPhotoMode(bool value)
	{
		if (!value && tpCam != null)
		{
			CheckSmoothBlur(!tpCam.EnableInput);
		}
		else
		{
			CheckSmoothBlur(false);
		}
	}
}
