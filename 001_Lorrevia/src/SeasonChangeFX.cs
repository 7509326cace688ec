/*
 * Plays a sound and particle bursts when the farm's season changes. The handler is subscribed in
 * Start and removed in OnDestroy.
 */
using Lorrevia.Attributes;
using Lorrevia.Utils;
using UnityEngine;

public class SeasonChangeFX : MonoBehaviour
{
	public ParticleSystem[] SpringParticles;
	public ParticleSystem[] SummerParticles;
	public ParticleSystem[] FallParticles;
	public ParticleSystem[] WinterParticles;

	public ClipGroup SeasonChangeSfx;

	void Start()
	{
		StageScript.Instance.FarmData.OnSeasonChange += this.FarmData_OnSeasonChange;
	}

	void OnDestroy()
	{
		// During teardown the stage or farm data may already be gone, so the unsubscribe is
		// guarded.
		if (BaseStageScript.HasInstance && StageScript.Instance.FarmData != null)
			StageScript.Instance.FarmData.OnSeasonChange -= this.FarmData_OnSeasonChange;
	}

	private void FarmData_OnSeasonChange(Season currentSeason, WeatherEffects effect)
	{
		if (!BaseStageScript.HasInstance)
			return;

		if (StageScript.Instance.PhotoMode)
			return;

		if (!StageScript.Instance.HasLocalPlayer)
			return;

		// Effects are skipped in photo mode, with no local player, or while that player is busy
		// with anything but chat or shop.
		if (StageScript.Instance.LocalPlayer.IsBusy && StageScript.Instance.LocalPlayer.BusyState != LocalPlayerScript.BusyStates.Chat && StageScript.Instance.LocalPlayer.BusyState != LocalPlayerScript.BusyStates.Shop)
			return;

		if (SeasonChangeSfx != null)
			SceneUtils.PlaySound(SeasonChangeSfx, 0f);

		// Only the array matching the new season plays. A season outside these four plays the
		// sound but no particles.
		switch (currentSeason) {
			case Season.Spring:
				foreach (var ps in SpringParticles) {
					ps.Play();
				}
				break;

			case Season.Summer:
				foreach (var ps in SummerParticles) {
					ps.Play();
				}
				break;

			case Season.Fall:
				foreach (var ps in FallParticles) {
					ps.Play();
				}
				break;

			case Season.Winter:
				foreach (var ps in WinterParticles) {
					ps.Play();
				}
				break;
		}
	}
}
