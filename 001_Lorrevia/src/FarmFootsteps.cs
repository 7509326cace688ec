/// <summary>
///     Footsteps for farm work levels
/// </summary>
public class FarmFootsteps : CharacterFootsteps {
    private PlayerScript subscribedPlayer;

    protected override void Start() {
        base.Start();

        // Without a stage instance no events are subscribed and no override is set here.
        if ( BaseStageScript.HasInstance ) {
            StageScript.Instance.FarmData.OnSeasonChange += FarmData_OnSeasonChange;
            if ( StageScript.Instance.HasLocalPlayer ) {
                // The player is stored so OnDestroy unsubscribes from the same object it
                // subscribed to, even if the stage no longer has a local player by then.
                subscribedPlayer = StageScript.Instance.LocalPlayer;
                subscribedPlayer.OnEndHouseTransition += LocalPlayer_OnEndHouseTransition;
            }

            // Applies the current house and weather state right away instead of waiting for the
            // first event.
            updateFootsteps();
        }
    }

    private void OnDestroy() {
        if ( BaseStageScript.HasInstance ) {
            StageScript.Instance.FarmData.OnSeasonChange -= FarmData_OnSeasonChange;
        }
        if ( subscribedPlayer != null ) {
            subscribedPlayer.OnEndHouseTransition -= LocalPlayer_OnEndHouseTransition;
            subscribedPlayer = null;
        }
    }

    /// <summary>
    ///     Updates footsteps to player state
    /// </summary>
    private void updateFootsteps() {
        // Revert to defaults when indoors
        if ( StageScript.Instance.HasLocalPlayer && StageScript.Instance.LocalPlayer.IsInHouse ) {
            SetActiveOverride( null );
        }
        else // Otherwise update footstep event tag, set by animation event, with weather
        {
            // Only rain and snow get an override tag; any other weather falls back to the default,
            // the same as being indoors.
            switch ( StageScript.Instance.FarmData.CurrentWeather ) {
                case WeatherEffects.Rain:
                    SetActiveOverride( "Rain" );
                    break;
                case WeatherEffects.Snow:
                    SetActiveOverride( "Snow" );
                    break;
                default:
                    SetActiveOverride( null );
                    break;
            }
        }
    }

    /// <summary>
    /// Both handlers ignore their arguments and re-read the house and weather state from
    /// StageScript.
    /// </summary>
    private void LocalPlayer_OnEndHouseTransition( PlayerScript arg1, bool isInside ) {
        updateFootsteps();
    }

    private void FarmData_OnSeasonChange( Season arg1, WeatherEffects arg2 ) {
        updateFootsteps();
    }
}
