/*
 * A physics-driven companion that follows its player using a small state machine of Idle, Sit,
 * Talk, Following and Jump. Each frame, Update checks line of sight and distance, respawns the pet
 * if it has fallen too far behind, picks the next state and writes targetVelocity. FixedUpdate
 * then smooth-damps the rigidbody's horizontal velocity toward that target, except during a jump.
 * Player gestures arrive through an event and can force following, start talking, or make a
 * following pet sit. Update reads player without a null check, so Player must be assigned before
 * the first frame.
 */
using UnityEngine;
using System.Collections;
using Lorrevia.Utils;
using Logic.Farm;

public abstract class PetScript : MonoBehaviour
{
    /// <summary>
    /// When true, Start subscribes to stage player removal so the pet is destroyed along with its
    /// player.
    /// </summary>
    public abstract bool IsRemote { get; }
    const float TurnSpeed = 4F;
    const float RespawnDistance = 30F;
    const float TimeBetweenJumps = 0.75F;
    const float JumpHeight = 3.3F;
    /// <summary>
    /// Read as the per-roll chance of talking when an idle pet's sit timer runs out; Update also
    /// adds it to the recorded jump start height.
    /// </summary>
    const float RandomTalkChange = 0.1F;
    const float RandomTalkMinTime = 4F;
    const float MinSitTime = 4F;
    /// <summary>
    /// Scaled by playerTileSize: outdoors 4 * 2 = 8 units before an idle pet follows. Unscaled, it
    /// is also the vertical gap beyond which Update respawns the pet.
    /// </summary>
    const float DistanceFollowWhenIdle = 4F;
    /// <summary>
    /// Outdoors this gives a stop radius of 1 * 2 = 2 units; without line of sight it shrinks to
    /// 0.6.
    /// </summary>
    const float DistanceStopWhenFollowing = 1F;
    
    protected Rigidbody rb;
    /// <summary>
    /// Running velocity state for Vector2.SmoothDamp in FixedUpdate; it is zeroed at a jump so the
    /// launch is not blended.
    /// </summary>
    protected Vector2 velDamp;
    RaycastHit hitInfo;
    Camera mainCam;
    Collider collider;
    /// <summary>
    /// Makes an Idle pet switch to Following after 0.5 s instead of sitting; the State setter
    /// clears it for any state other than Idle.
    /// </summary>
    bool forceFollow;
    protected Vector2 targetVelocity;
    float lastJumpTime;
    float heightBeforeJump;
    float lastStateChangeTime;
    float lastTalkTime;
    PetState state;
    bool canSeePlayer;
    public PetBody Body => GetComponent<PetBody>();
    /// <summary>
    /// With applyDelta false, the pet teleports and its velocity is cleared; with true, it moves
    /// through MovePosition on the next physics step.
    /// </summary>
    public void SetPosition(Vector3 position, bool applyDelta = false)
    {
        if(!applyDelta)
        {
            rb.velocity = Vector3.zero;
            rb.position = position;
        }
        else
        {
            rb.MovePosition(position);
        }
    }
    public void SetRotation(Quaternion rotation)
    {
        rb.MoveRotation(rotation);
    }
    public Vector3 Velocity => rb.velocity;
    
    public event System.Action<Vector3, Vector3> OnRespawn;
    public event System.Action<Vector3> OnJump;

    public enum PetState
    {
        Idle, Following, Talk, Sit, Jump
    }

    public PetState State
    {
        get
        {
            return state;
        }
        protected set
        {
            // Timestamps change only on a real state change, so re-setting the same state does not
            // restart its timer. The Jump and Talk times feed the jump cooldown and the minimum
            // gap between talks.
            if (state != value)
            {
                lastStateChangeTime = Time.time;
                switch(value)
                {
                    case PetState.Jump:
                        lastJumpTime = Time.time;
                        break;
                    case PetState.Talk:
                        lastTalkTime = Time.time;
                        break;
                }
            }
            state = value;
            
            // This runs even when the value is unchanged, so any non-Idle assignment cancels a
            // forced follow.
            if (state != PetState.Idle)
            {
                forceFollow = false;
            }
        }
    }

    public bool CanSeePlayer
    {
        get
        {
            return canSeePlayer;
        }
    }

    PlayerScript player;

    public PlayerScript Player
    {
        get
        {
            return player;
        }

        // Moves the gesture subscription from the old player to the new one and re-seeds the last
        // seen position. A null value throws on the transform access.
        set
        {
            onPlayerChange(player, value);
            player = value;
            lastValidTargetPos = player.transform.position;
        }
    }

    protected virtual void onPlayerChange(PlayerScript oldPlayer, PlayerScript newPlayer)
    {
        if (oldPlayer != null)
        {
            oldPlayer.OnGestureStart -= Player_OnGestureStart;
        }

        if (newPlayer != null)
        {
            newPlayer.OnGestureStart += Player_OnGestureStart;
        }
    }

    void Player_OnGestureStart()
    {
        if (player.CurrentGesture != null)
        {
            // The delay is the longer of the start animation and 45% of the middle one: start 0.6
            // s, middle 2 s gives max(0.6, 0.9) = 0.9 s.
            StartCoroutine(talkDelayed(Mathf.Max(player.CurrentGesture.StartAnim.TimeLength, player.CurrentGesture.MiddleAnim.TimeLength * 0.45F)));
        }
    }

    IEnumerator talkDelayed(float delayTime)
    {
        yield return new WaitForSeconds(delayTime);
        // The state is read after the delay, not when the gesture began.
        switch (state)
        {
            case PetState.Idle:
            case PetState.Sit:
                var targetVec = (player.transform.position._XZ() - this.transform.position._XZ()).magnitude;

                // Outdoors, beyond 2 units a come-here or whistle gesture switches to Idle with
                // forceFollow set. Closer than that, or for any other gesture, the pet talks.
                if (targetVec > DistanceStopWhenFollowing * playerTileSize)
                {
                    if (player.CurrentGesture.name == "EmoteComeHere" || player.CurrentGesture.name == "EmoteWhistle")
                    {
                        State = PetState.Idle;
                        forceFollow = true;
                        break;
                    }
                }
                
                State = PetState.Talk;
                break;

            // Only a deny gesture affects a pet that is following; it makes the pet sit.
            case PetState.Following:
                if (player.CurrentGesture.name == "EmoteDeny")
                {
                    State = PetState.Sit;
                }
                break;
        }
    }

    public virtual void Start()
    {
        rb = GetComponent<Rigidbody>();
        // A threshold of zero stops the body from sleeping, so velocity changes keep taking
        // effect.
        rb.sleepThreshold = 0;
        rb.velocity = Vector3.zero;
        state = PetState.Idle;
        lastStateChangeTime = 0;
        collider = GetComponent<Collider>();
        hitInfo = default(RaycastHit);
        mainCam = Camera.main;

        // OnDestroy undoes this subscription under the same conditions.
        if (IsRemote && BaseStageScript.HasInstance)
        {
            StageScript.Instance.OnPlayerRemoved += OnPlayerRemoved;
        }
    }

    protected virtual void OnDestroy()
    {
        if (IsRemote && BaseStageScript.HasInstance)
        {
            StageScript.Instance.OnPlayerRemoved -= OnPlayerRemoved;
        }
    }

    private void OnPlayerRemoved(PlayerScript player)
    {
        if (player == Player)
        {
            Destroy(this.gameObject);
        }
    }

    public void Respawn()
    {
        var spawnPos = Player.transform.position;

        bool foundValid = false;

        // The camera-based spot is tried only for a local player.
        if (mainCam != null && !player.IsRemote)
        {
            // The dot product of camera forward and the camera-to-pet direction in the XZ plane; a
            // value of 0 or less means the pet is level with or behind the camera.
            var angle = Vector3.Dot(mainCam.transform.forward._XZ().normalized, (transform.position - mainCam.transform.position)._XZ().normalized);
            var raycastConnected = Physics.Raycast(mainCam.transform.position, mainCam.transform.forward, 100, 257);
            if (angle <= 0 || raycastConnected)
            {
                // The candidate is 2 units behind the camera, flattened and then set to the
                // camera's height before being dropped to the ground.
                var camPos = mainCam.transform.position - mainCam.transform.forward * 2F;
                var halfPos = camPos._XZ();
                spawnPos = halfPos._X0Y();
                
                spawnPos.y = mainCam.transform.position.y;

                var chunk = StageScript.Instance.FarmData.GetPosToChunk(spawnPos);
                var tchunk = StageScript.Instance.FarmData.GetChunk(chunk);

                // The spot is accepted only in an existing, unlocked chunk, where a 50-unit
                // downward ray from 1 unit above hits a collider with a shared physics material;
                // the pet is placed 0.3 units above that hit.
                if (tchunk != null && tchunk.IsUnlocked && Physics.Raycast(spawnPos + Vector3.up, -Vector3.up, out hitInfo, 50F, 257) )
                {
                    if (hitInfo.collider.sharedMaterial != null)
                    {
                        spawnPos = hitInfo.point + new Vector3(0, 0.3F, 0);
                        foundValid = true;
                    }
                }
            }
        }

        if (!foundValid)
        {
            spawnPos = Player.transform.position + GameMath.RandomVector2(.5F, .8F).ToVector3XZ() + new Vector3(0,0.3F,0);

            // Ensure pet doesnt respawn through walls if player is near wall.
            var raycastOrigin = Player.transform.position + new Vector3(0, 0.5F, 0);
            var raycastDir = (spawnPos - raycastOrigin);
            // If anything lies between a point 0.5 above the player and the random spot, the pet
            // spawns at that raised point instead.
            if (Physics.Raycast(raycastOrigin, raycastDir, raycastDir.magnitude))
            {
                spawnPos = raycastOrigin;
            }
        }


        // While the player's gesture is slotted, nothing moves and no event fires; the next Update
        // checks again.
        if (Player.IsCurrentGestureSlotted)
        {
            return;
        }

        // Subscribers get the old position and the new one before the teleport.
        if (OnRespawn != null)
            OnRespawn(transform.position, spawnPos);

        transform.position = spawnPos;
        transform.rotation = Quaternion.AngleAxis(Random.value * 360F, Vector3.up);
        State = PetState.Idle;

        if (rb != null)
        {
            rb.velocity = Vector3.zero;
        }
        targetVelocity = Vector2.zero;
        // Re-seeding the target stops the pet from heading for a stale last seen spot.
        lastValidTargetPos = Player.transform.position;
    }

    void OnDrawGizmosSelected()
    {
        if (rb == null)
        {
            return;
        }

        Gizmos.color = Color.yellow;
        Gizmos.DrawLine(transform.position, transform.position + rb.velocity);

        Gizmos.color = Color.cyan;
        Gizmos.DrawWireSphere(lastValidTargetPos, 0.5F);
    }

    public void Update()
    {
        var playerToThis = (player.transform.position - transform.position);
        var playerToThisDist = playerToThis.magnitude;
        var targetPos = player.transform.position;

        var prevCanSeePlayer = canSeePlayer;
        var respawnDistance = RespawnDistance;

        // Sight test: a ray from head height toward the player, capped at the respawn distance;
        // any hit on the mask counts as blocked.
        canSeePlayer = !Physics.Raycast(transform.position + headOffset, targetPos + headOffset - transform.position, out RaycastHit hit, Mathf.Min(playerToThisDist, RespawnDistance), 4097);      

        if (canSeePlayer)
        {
            lastValidTargetPos = targetPos;
        }
        else
        {
            // Without sight, the pet heads for the last point where it saw the player.
            targetPos = lastValidTargetPos;
            // The respawn range shrinks from 30 toward 15 as the vertical gap grows to 1 unit: a
            // gap of 0.5 gives 22.5.
            respawnDistance = Mathf.Lerp(RespawnDistance, 15F, Mathf.Clamp01(Mathf.Abs(player.transform.position.y - transform.position.y)));
        }

        var playerTargetToThis = targetPos._XZ() - (transform.position._XZ());
        var playerTargetToThisDist = playerTargetToThis.magnitude;

        // The distance is measured to the real player, but the height check uses the target, which
        // may be the last seen point.
        if (playerToThisDist > respawnDistance || Mathf.Abs(targetPos.y - transform.position.y) > DistanceFollowWhenIdle)
        {
            Respawn();
            return;
        }

        var velocity = rb.velocity._XZ();
        var mag = velocity.magnitude;

        // During a jump, any motion counts as full speed so the pet turns fully toward its flight
        // direction.
        if (mag > 0.01F && state == PetState.Jump)
        {
            mag = 1;
        }

        if (mag > 0.05F)
        {
            var velMixer = Mathf.Clamp01(mag);

            // At speed 1 or more the blend factor is 4 * dt: with dt 0.02, about 8% of the
            // remaining angle per frame. Slower speeds turn proportionally less.
            Quaternion targetRot = Quaternion.Lerp(transform.rotation, Quaternion.LookRotation(velocity._X0Y()), Mathf.Lerp(0F, TurnSpeed, velMixer) * Time.deltaTime);
            rb.MoveRotation(targetRot);
        }

        // Losing sight of the player pulls an idle or sitting pet into forced following.
        if (prevCanSeePlayer && !CanSeePlayer)
        {
            if (State == PetState.Idle || State == PetState.Sit)
            {
                State = PetState.Idle;
                forceFollow = true;
            }
        }

        switch (state)
        {
            case PetState.Sit:
                targetVelocity = Vector2.zero;
                // Regaining sight wakes a sitting pet and forces it to follow.
                if (CanSeePlayer && !prevCanSeePlayer)
                {
                    State = PetState.Idle;
                    forceFollow = true;
                }
                else if (playerToThisDist > playerTileSize * DistanceFollowWhenIdle && canSeePlayer)
                {
                    State = PetState.Idle;
                }

                break;
            case PetState.Idle:
                targetVelocity = Vector2.zero;

                var timeSinceStateChange = (Time.time - lastStateChangeTime);

                // After 4 s idle without forceFollow, the pet always leaves Idle. It talks on a
                // 10% roll if its last talk was over 4 s ago, and sits otherwise.
                if (!forceFollow && timeSinceStateChange > MinSitTime)
                {
                    if (Time.time - lastTalkTime > RandomTalkMinTime && UnityEngine.Random.value < RandomTalkChange)
                    {
                        State = PetState.Talk;
                    }
                    else
                    {
                        State = PetState.Sit;
                    }
                }
                else if (forceFollow || playerTargetToThisDist > playerTileSize * DistanceFollowWhenIdle)
                {
                    // The pet stays idle for 0.5 s before it starts following.
                    if (timeSinceStateChange > 0.5F)
                    {
                        State = PetState.Following;
                    }
                }
                break;
            case PetState.Following:
                collider.enabled = true;
                // A fence jump needs the pet to be moving, a 0.75 s cooldown since the last jump,
                // and a fence within 0.6 units along the flat direction to the target.
                if (mag > 0.05F && Time.time - lastJumpTime > TimeBetweenJumps)
                {
                    var rayStart = transform.position + headOffset;
                    var rayDir = (targetPos - transform.position)._X0Z().normalized;
                    if (Physics.Raycast(rayStart, rayDir, 0.6F, 1 << GameGlobals.LayerFence))
                    {
                        velDamp = Vector2.zero;
                        targetVelocity = rayDir._XZ().normalized * 2F;
                        // The launch is 2 units/s horizontally and 3.3 upward. The collider is
                        // disabled so the pet passes over the fence, and FixedUpdate skips damping
                        // so the launch velocity is kept.
                        rb.velocity = new Vector3(targetVelocity.x, JumpHeight, targetVelocity.y);
                        heightBeforeJump = transform.position.y + RandomTalkChange;
                        State = PetState.Jump;
                        collider.enabled = false;
                        if (OnJump != null)
                            OnJump(transform.position);
                    }
                }

                // Speed goes from 1 at 3 units or less to 5 at 7 units or more: at 5 units the
                // mixer is 0.5, its square root about 0.71, giving a speed of about 3.8.
                var mixer = Mathf.Clamp01((playerToThisDist - 3F) / 4F);

                var randOffs = targetPos._XZ();
                // A sideways drift along the player's right, taken from Perlin noise at the target
                // position and centred on zero. It is scaled by 5 outdoors, 2 indoors with sight,
                // and 0 indoors without sight.
                randOffs += player.transform.right._XZ() * ((Mathf.PerlinNoise(randOffs.x * 0.15F, randOffs.y * 0.17F) - 0.5F) * (player.IsInHouse ? (canSeePlayer ? 2 : 0) : 5));
                targetVelocity = (randOffs - transform.position._XZ()).normalized * Mathf.Lerp(1F, 5F, Mathf.Sqrt(mixer));

                if (playerTargetToThisDist < DistanceStopWhenFollowing * playerTileSize * (canSeePlayer ? 1 : 0.3F))
                {
                    State = PetState.Idle;
                }

                break;
            case PetState.Jump:
                var timePassed = Time.time - lastStateChangeTime;
                // The collider comes back only once the pet falls faster than 1 unit/s.
                collider.enabled = rb.velocity.y < -1;
                
                // The jump ends once the pet is below its start height after 0.5 s, or after 1 s
                // regardless, because && binds tighter than ||.
                if (transform.position.y < heightBeforeJump && timePassed > 0.5F || timePassed > 1F)
                {
                    State = PetState.Following;
                }
                break;

            case PetState.Talk:
                targetVelocity = Vector2.zero;

                var timeTalking = (Time.time - lastStateChangeTime);
                
                // A talk lasts 2.5 s before the pet returns to Idle.
                if (timeTalking > 2.5F)
                {
                    State = PetState.Idle;
                }
                break;
        }

        if (State != PetState.Jump && CanSeePlayer)
        {
            // "Too close to player", dont want to run into player.'

            var tooClose = 1F - Mathf.Clamp01((playerTargetToThisDist - 0.1F) / 0.3F);
            var normalOfPlayer = -playerTargetToThis.normalized * tooClose;
            targetVelocity += normalOfPlayer;
        }
    }

    /// <summary>
    /// The tile size is 1 indoors and 2 outdoors; it scales the follow, stop and sit-wake
    /// distances.
    /// </summary>
    float playerTileSize => player.IsInHouse ? 1F : 2F;
    /// <summary>
    /// Lifts every ray origin 0.2 units so ground contact does not block the sight and fence
    /// checks.
    /// </summary>
    Vector3 headOffset = Vector3.up * 0.2F;
    protected Vector3 lastValidTargetPos;
        
    /// <summary>
    /// Skipped during a jump so the launch velocity is not damped. Otherwise horizontal velocity
    /// eases toward targetVelocity with a 0.2 s smoothing time and a 6 units/s cap, while vertical
    /// velocity is left to physics.
    /// </summary>
    public void FixedUpdate()
    {
        if (state == PetState.Jump)
            return;

        var vel = rb.velocity;

        // Damp in XZ plane
        var nextVel = Vector2.SmoothDamp(vel._XZ(), targetVelocity, ref velDamp, 0.2F, 6F, Time.fixedDeltaTime);
        rb.velocity = new Vector3(nextVel.x, vel.y, nextVel.y);
    }
}
