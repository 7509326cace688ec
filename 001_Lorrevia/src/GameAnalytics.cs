/*
 * Sends gameplay analytics through one reused EventHitBuilder. The constructor tags it with play
 * mode, farm ownership and both experience levels, subscribes to stage, farm and player events,
 * starts a session and logs Start Game. Each later event goes through LogEvent, which refreshes
 * the level and tick values before sending. On a dedicated server nothing is built or subscribed.
 */
using UnityEngine;

public class GameAnalytics {
    EventHitBuilder builder;
    public GameAnalytics()
    {
        // Returning here leaves builder null, which turns every later LogEvent call into a no-op.
        if ( GameInit.Instance.DedicatedServer)
            return;
        builder = new EventHitBuilder();
        builder.SetCustomDimension( 1, StageScript.Instance.IsOnline ? "Online" : "Local" );
        builder.SetCustomDimension( 2, StageScript.Instance.FarmData.IsLocal ? "OwnFarm" : "GuestFarm" );
        builder.SetCustomDimension( 3, StageScript.Instance.FarmData.Experience.Level.ToString() );
        builder.SetCustomDimension( 4, StageScript.Instance.LocalPlayer.Experience.Level.ToString() );

        builder.SetCustomMetric( 1, StageScript.Instance.FarmData.Experience.Level.ToString() );
        builder.SetCustomMetric( 2, StageScript.Instance.LocalPlayer.Experience.Level.ToString() );
        builder.SetCustomMetric( 3, StageScript.Instance.FarmData.WorldTicks.ToString() );

        builder.SetEventCategory("Gameplay");
        // Farm level and quest events are tracked only when the farm is local; stage end and
        // player level-ups are tracked either way.
        if ( StageScript.Instance.FarmData.IsLocal )
        {
            StageScript.Instance.FarmData.OnLevelUp += FarmData_OnLevelUp;
            StageScript.Instance.FarmData.OnItemLevelUp += FarmData_OnItemLevelUp;
            StageScript.Instance.FarmData.OnQuestComplete += FarmData_OnQuestComplete;
        }
        StageScript.Instance.OnStageFinished += Instance_OnStageFinished;
        StageScript.Instance.LocalPlayer.OnLevelUp += Player_OnLevelUp;

        builder.SetEventAction( "Start Game" );
        GoogleAnalyticsV4.getInstance().StartSession();
        GoogleAnalyticsV4.getInstance().LogEvent( builder );
    }

    void FarmData_OnLevelUp(Logic.Farm.Experience obj)
    {
        LogEvent("Farm Level Up", obj.Level);
    }

    void Player_OnLevelUp(Logic.Farm.Experience level)
    {
        LogEvent( "Player Level Up", level.Level );
    }

    void FarmData_OnItemLevelUp(HarvestItemDefinition item, Logic.Farm.Experience obj)
    {
    }
    
    void FarmData_OnQuestComplete(Quest questComplete)
    {
        LogEvent( "Quest Complete" );
    }

    void Instance_OnStageFinished()
    {
        // The session is stopped before the final event is logged.
        GoogleAnalyticsV4.getInstance().StopSession();
        LogEvent( "StageFinished" );
    }

    private void LogEvent( string action, long value )
    {
        LogEvent( action, null, value );
    }
    /// <summary>
    /// Dimensions 1 and 2 keep the constructor's values, and only the levels and world ticks are
    /// rewritten per event. The label defaults to empty and the value to 1, so Quest Complete is
    /// sent with an empty label and a value of 1.
    /// </summary>
    private void LogEvent(string action, string label = null, long value = 1)
    {
        if (builder == null || !StageScript.HasInstance || !StageScript.Instance.HasLocalPlayer || StageScript.Instance.FarmData == null)
            return;

        builder.GetCustomMetrics()[ 1 ] = StageScript.Instance.FarmData.Experience.Level.ToString();
        builder.GetCustomMetrics()[ 2 ] = StageScript.Instance.LocalPlayer.Experience.Level.ToString();
        builder.GetCustomMetrics()[ 3 ] = StageScript.Instance.FarmData.WorldTicks.ToString();

        builder.GetCustomDimensions()[ 3 ] = StageScript.Instance.FarmData.Experience.Level.ToString();
        builder.GetCustomDimensions()[ 4 ] = StageScript.Instance.LocalPlayer.Experience.Level.ToString();
        builder.SetEventAction(action);

        if (label == null)
            label = string.Empty;
        builder.SetEventLabel(label);
        builder.SetEventValue(value);

        GoogleAnalyticsV4.getInstance().LogEvent(builder);
    }

}
