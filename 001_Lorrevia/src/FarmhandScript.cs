/*
 * Base behaviour for AI farmhands: Rigidbody-driven movement setters, a small state machine whose
 * transitions raise OnStateChanged, and a work cycle on farm tiles. Derived classes call
 * StartWorking, which validates a tile with CanWorkTile and fixes the work type and duration, and
 * later call PerformWork to apply that work to the building's farm data. Local instances mirror
 * the start, idle and perform steps to the network while online and playing; remote ones only
 * apply them. Start must run before the movement setters, because it caches the Rigidbody they
 * use.
 */
using UnityEngine;
using RootMotion.FinalIK;
using Lorrevia.Utils;

// Script that allows AI to control farmhands
public abstract class FarmhandScript : MonoBehaviour, ICharacterController
{
    /// <summary>
    /// Null until SetNetworkTransform is called; InvokeTeleport and OnDestroy skip their network
    /// steps while it is null.
    /// </summary>
    protected NetworkFarmhandTransform networkTransform;
    /// <summary>
    /// Must be set before StartWorking or PerformWork, which read its FarmData without a null
    /// check.
    /// </summary>
    protected Logic.Farm.Buildings.Building building;

    public void SetNetworkTransform(NetworkFarmhandTransform networkTransform)
    {
        this.networkTransform = networkTransform;
    }

    public abstract bool IsRemote { get; }

    // PUBLIC
    public Logic.Farm.Buildings.Building Building { get { return building; } set { building = value; } }

    protected Rigidbody rb;
    protected Collider collider;
    protected float lastStateChangeTime;

    public abstract void ReturnToBase();

    /// <summary>
    /// Without applyDelta the body snaps to the position and its velocity is cleared; with
    /// applyDelta MovePosition moves it through the physics step and keeps its velocity.
    /// </summary>
    public void SetPosition( Vector3 position, bool applyDelta = false )
    {
        if ( !applyDelta )
        {
            rb.velocity = Vector3.zero;
            rb.position = position;
        }
        else
        {
            rb.MovePosition( position );
        }
    }

    public void SetVelocity( Vector3 velocity )
    {
        rb.velocity = velocity;
    }

    public void SetRotation( Quaternion rotation )
    {
        rb.MoveRotation( rotation );
    }

    public Vector3 Velocity { get { return rb.velocity; } }


    // STATES
    public enum FarmhandState {
        Idle,
        GoingToTile,
        TeleportingToTile,
        Working,
        Jump
    }

    protected FarmhandState state;
    public FarmhandState State {
        get { return state; }
        // The timestamp and the event change only on a real transition, so setting Working twice
        // fires once. Handlers get the new value before the field is written, so reading State
        // inside a handler still returns the old state.
        protected set {
            if ( state != value )
            {
                lastStateChangeTime = Time.time;
                if ( OnStateChanged != null )
                    OnStateChanged( value );
            }
            state = value;
        }
    }

    public virtual void Start()
    {
        rb = GetComponent<Rigidbody>();
        rb.sleepThreshold = 0.0f;
        rb.velocity = Vector3.zero;
        rb.isKinematic = false;
        rb.useGravity = true;
        // Writes the field directly rather than through State, so no OnStateChanged fires for the
        // initial Idle.
        state = FarmhandState.Idle;
        lastStateChangeTime = 0f;

        collider = GetComponent<Collider>();

        // Both IK components are optional; when present they are set to their cheapest settings,
        // the fastest grounding quality and zero solver iterations.
        var ik = GetComponentInChildren<GrounderFBBIK>();
        if ( ik != null )
            ik.solver.quality = Grounding.Quality.Fastest;

        var ik2 = GetComponentInChildren<FullBodyBipedIK>();
        if ( ik2 != null )
        {
            ik2.solver.iterations = 0;
        }
    }

    // EVENTS
    public event System.Action<FarmhandScript> OnStartWork;
    public event System.Action<FarmhandScript.FarmhandState> OnStateChanged;
    public event System.Action<Vector3, Vector3> OnTeleport;
    public event System.Action<FarmhandScript> OnDestroyed;

    // WORK TARGET
    Logic.Farm.FarmTile workTile;
    public Logic.Farm.FarmTile WorkTile {
        get{ return workTile; }
    }

    WorkType workType;
    public WorkType WorkType {
        get{ return workType; }
    }

    protected float workDuration;
    protected float workAnimationDuration;
    protected bool performedWork;
    /// <summary>
    /// Validates the tile again at the moment of starting. Success enters Working and stores the
    /// tile, type and timings; failure drops to Idle. Only a non-remote instance broadcasts either
    /// outcome.
    /// </summary>
    protected void StartWorking( FarmTileId targetTile )
    {
        WorkType workType;

        if ( CanWorkTile( targetTile, building.FarmData, out workType ) )
        {
            State = FarmhandState.Working;
            this.workTile = building.FarmData.GetTile( targetTile );
            this.workType = workType;
            this.performedWork = false;

            float workAnimationDurationVar;
            // An empty tile passes null as the item definition; the animation length comes back
            // through the out parameter.
            workDuration = GameGlobals.WorkDuration( workType, workTile.IsEmpty ? null : workTile.Contents.ShopItemDefinition, false, out workAnimationDurationVar ) ;
            this.workAnimationDuration = workAnimationDurationVar;

            if ( OnStartWork != null )
                OnStartWork( this );

            if ( !IsRemote && StageScript.Instance.IsOnline && StageScript.Instance.IsPlaying )
                StageScript.Instance.NetworkLogic.SendFarmhandStartWork( this, targetTile );
        }
        else
        {
            State = FarmhandState.Idle;

            if ( !IsRemote && StageScript.Instance.IsOnline && StageScript.Instance.IsPlaying )
                StageScript.Instance.NetworkLogic.SendFarmhandIdle( this );
        }
    }

    /// <summary>
    /// Checks the tile again, since it may have changed after StartWorking, then calls Work with
    /// true where CanWorkTile passes false. Its result and reason are ignored. If the tile no
    /// longer qualifies, nothing is applied and no message is sent.
    /// </summary>
    protected void PerformWork( FarmTileId targetTile )
    {
        WorkType workType;

        if ( CanWorkTile( targetTile, building.FarmData, out workType ) )
        {
            // Do work
            FailedActionReason reason;
            building.FarmData.Work( null, true, building.FarmData.GetTile( targetTile ), workType, out reason );

            if ( !IsRemote && StageScript.Instance.IsOnline && StageScript.Instance.IsPlaying )
                StageScript.Instance.NetworkLogic.SendFarmhandPerformWork( this, targetTile );
        }
    }

    /// <summary>
    /// Checks run in a fixed order: an empty gravel tile is plowed; otherwise the content category
    /// decides, with ready contents harvested and growing contents refilled when they need it. On
    /// false, workType may still hold Plow or Refill from a rejected branch, so callers should use
    /// it only when the result is true.
    /// </summary>
    public static bool CanWorkTile( FarmTileId tile, Logic.Farm.FarmData farmData, out WorkType workType )
    {
        workType = WorkType.Harvest;

        Logic.Farm.FarmTile farmTile = farmData.GetTile( tile );
        // An unknown tile id gives false, with workType left at Harvest.
        if ( farmTile == null )
            return false;

        if ( farmTile.IsEmpty )
        {
            // plow
            if ( farmTile.Floor == FarmTileState.Gravel ) {
                workType = WorkType.Plow;
                FailedActionReason reason;
                if (farmData.Work(null, false, farmTile, workType, out reason))
                    return true;
            }
            return false;
        }

        if ( farmTile.Contents.Category == FarmTileContentsType.Building )
        {
            var contents = (Logic.Farm.Contents.BuildingTileContents)farmTile.Contents;
            if ( contents.Building.Definition.Interaction == BuildingDefinition.BuildingInteractions.PeriodicHarvest )
            {
                workType = WorkType.Harvest;
                FailedActionReason reason;
                if ( contents.CanWork( null, workType, out reason ) )
                    return true;
            }
        }

        if ( farmTile.Contents.Category == FarmTileContentsType.Animal )
        {
            var contents = (Logic.Farm.Contents.AnimalFieldContents)farmTile.Contents;
            switch ( contents.State ) {
            // Ready animals are harvested without a CanWork call, unlike growing ones, which also
            // need PendingFeeds above zero.
            case Logic.Farm.Contents.AnimalFieldContents.AnimalState.ReadyToHarvest:
                workType = WorkType.Harvest;
                return true;
            case Logic.Farm.Contents.AnimalFieldContents.AnimalState.Growing:
                if ( contents.Field.PendingFeeds > 0 )
                {
                    workType = WorkType.Refill;
                    FailedActionReason reason;
                    if ( contents.CanWork( null, workType, out reason ) )
                        return true;
                }
                break;
            }
        }

        if ( farmTile.Contents.Category == FarmTileContentsType.Crop )
        {
            var contents = (Logic.Farm.Contents.FarmCrop)farmTile.Contents;
            switch ( contents.State ) {
            case Logic.Farm.Contents.FarmCrop.PlantState.ReadyToHarvest:
                workType = WorkType.Harvest;
                return true;
            case Logic.Farm.Contents.FarmCrop.PlantState.Growing:
                // Below 15% water a growing crop needs refilling: 0.10 gives Refill, while 0.15 or
                // more ends in false.
                if ( contents.WaterProgress < 0.15F )
                {
                    workType = WorkType.Refill;
                    return true;
                }
                break;
            }
        }

        if ( farmTile.Contents.Category == FarmTileContentsType.Flower )
        {
            var contents = (Logic.Farm.Contents.FarmFlower)farmTile.Contents;
            switch ( contents.State ) {
            case Logic.Farm.Contents.FarmFlower.FlowerState.ReadyToHarvest:
                workType = WorkType.Harvest;
                return true;
            case Logic.Farm.Contents.FarmFlower.FlowerState.Growing:
                if ( contents.WaterProgress < 0.15F )
                {
                    workType = WorkType.Refill;
                    return true;
                }
                break;
            }
        }

        // Ponds have no state switch; CanWork alone decides whether they can be harvested.
        if ( farmTile.Contents.Category == FarmTileContentsType.Pond )
        {
            var contents = (Logic.Farm.Contents.PondContents)farmTile.Contents;
            FailedActionReason reason;
            if ( contents.CanWork( null, WorkType.Harvest, out reason ) )
            {
                workType = WorkType.Harvest;
                return true;
            }
        }

        if ( farmTile.Contents.Category == FarmTileContentsType.Tree )
        {
            var contents = (Logic.Farm.Contents.FarmTree)farmTile.Contents;
            switch ( contents.State ) {
            case Logic.Farm.Contents.FarmTree.TreeState.ReadyToHarvest:
                workType = WorkType.Harvest;
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// The network transform gets the destination and the current rotation before the local
    /// OnTeleport listeners run.
    /// </summary>
    protected void InvokeTeleport( Vector3 from, Vector3 to )
    {
        if (networkTransform != null)
        {
            networkTransform.WasTeleported(to, transform.rotation);
        }

        if ( OnTeleport != null )
            OnTeleport( from, to );
    }

    public float Speed {
        get{ return rb.velocity._XZ().magnitude; }
    }

    public void Destroy()
    {
        // Unity destroys the object at the end of the frame, so OnDestroyed listeners still see a
        // live object.
        Destroy( gameObject );
        if ( OnDestroyed != null )
            OnDestroyed( this );
    }

    void OnDestroy()
    {
        // Only an online host removes the networked view, and only when a network transform is
        // attached and the current round, its game data and its network logic all exist.
        if (networkTransform != null && StageScript.HasInstance && StageScript.Instance.IsOnline && StageScript.Instance.IsHost)
        {
            Logic.Mode.FarmWithFriendsGameRound round = Lorrevia.GameUtils.Mode.GameManager.GetCurrentRound<Logic.Mode.FarmWithFriendsGameRound>();
            if (round != null && round.GameData != null && round.GameData.NetworkLogic != null)
                round.GameData.NetworkLogic.DestroyNetworkView(networkTransform.gameObject);
        }
    }
}
