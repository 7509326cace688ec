/*
 * Switches the "_Border" value of the local player's camera blur material between its starting
 * value and HouseBorder whenever a house transition ends. Start reads the starting value and
 * subscribes to the transition event, and OnDestroy unsubscribes.
 */
using UnityEngine;
using UnityEngine.Assertions;

internal class FakeBlurFX : MonoBehaviour {
    /// <summary>
    ///     Blur object
    /// </summary>
    private SuperBlur.SuperBlurFake blur;

    /// <summary>
    ///     Border when outdoors
    /// </summary>
    private float defaultBorder;

    /// <summary>
    ///     Border when indoors
    /// </summary>
    public float HouseBorder = 0.4f;

    private void Start() {
        if ( StageScript.Instance.HasLocalPlayer ) {
            blur = StageScript.Instance.LocalPlayer.Controller.ThirdPersonCamera.GetComponent<SuperBlur.SuperBlurFake>();

            // Read before any transition changes it, so leaving a house restores the border the
            // material started with.
            defaultBorder = blur.blurMaterial.GetFloat( "_Border" );

            StageScript.Instance.LocalPlayer.OnEndHouseTransition += LocalPlayer_OnEndHouseTransition;
        }
    }

    private void LocalPlayer_OnEndHouseTransition( PlayerScript arg1, bool isInHouse ) {
        if ( isInHouse ) {
            blur.blurMaterial.SetFloat( "_Border", HouseBorder );
        }
        else {
            blur.blurMaterial.SetFloat( "_Border", defaultBorder );
        }
    }

    private void OnDestroy() {
        if ( BaseStageScript.HasInstance && StageScript.Instance.HasLocalPlayer ) {
            StageScript.Instance.LocalPlayer.OnEndHouseTransition -= LocalPlayer_OnEndHouseTransition;
        }
    }
}
