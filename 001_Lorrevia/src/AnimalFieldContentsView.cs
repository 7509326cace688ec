/*
 * Shows the animals, trough and harvest marker for one tile of an animal field, driving them from
 * the tile's AnimalFieldContents model. Init subscribes to the model's events, and Start decides
 * how many animal instances the tile gets. Each instance runs its own MoveAround coroutine, which
 * alternates idle waits with FollowPath walks across the field's cell paths using Rigidbody
 * velocity. Only the field's main tile owns a trough, whose scale tracks the field's fill progress
 * through RefillEvent and animateTroughSize. The started flag makes DoWobbles and RefillEvent do
 * nothing until Start has run.
 */
using Logic.Farm;
using Logic.Farm.Contents;
using Lorrevia.Utils;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

internal class AnimalFieldContentsView : FarmTileContentsView
{
    public GameObject AnimalRoot;

    /// <summary>
    /// Target horizontal speed in FollowPath; each step, SmoothDamp moves the Rigidbody's XZ
    /// velocity toward it.
    /// </summary>
    public float WalkSpeed = 0.75f;
    /// <summary>
    /// Base idle time: MoveAround waits between 0.5x and 1.5x this value, then multiplies by
    /// GetWaitTimeFactor.
    /// </summary>
    public float WaitTime = 4.0f;
    /// <summary>
    /// Multiplied by Time.fixedDeltaTime to get the per-step Lerp factor toward the walking
    /// direction.
    /// </summary>
    [Range(0.1f, 3f)] public float TurnSpeed = 1.2f;

    /// <summary>
    /// Active only while the model's state is ReadyToHarvest (see StateChangeEvent).
    /// </summary>
    public GameObject ResourceRoot;

    private AnimalFieldContents animal;
    /// <summary>
    /// Exists only while this tile is the field's main tile; OnMainTileChanged creates and destroys
    /// it.
    /// </summary>
    private GameObject trough;
    /// <summary>
    /// Resolved in Start, cleared by OnFieldChanged, and re-resolved lazily at the top of
    /// MoveAround.
    /// </summary>
    AnimalFieldView fieldView;
    /// <summary>
    /// Kept after the object is disabled so OnEnable can pass the same enumerator to StartCoroutine
    /// again.
    /// </summary>
    private IEnumerator troughCoroutine;
    private Vector3 baseAnimalScale;
    /// <summary>
    /// Reused buffer that DoWobbles clears and refills on every call.
    /// </summary>
    private List<KeyValuePair<Transform, Vector3>> transforms = new List<KeyValuePair<Transform, Vector3>>(2);
    /// <summary>
    /// One static instance is shared by all views and yielded on every physics step of FollowPath.
    /// </summary>
    private static WaitForFixedUpdate waitForFixed = new WaitForFixedUpdate();

    /// <summary>
    /// Per-animal state: cached components, the varied scale, and the coroutine handles needed to
    /// stop or restart that animal.
    /// </summary>
    private class AnimalInstance
    {
        public Animator animator;
        public MilkVertexAnimation[] vertexAnimators;
        public LODGroup lod;
        public Rigidbody rb;
        public GameObject animal;
        public Vector3 scale;
        public bool moveAroundCoroutineStopped;
        public IEnumerator moveAroundCoroutine;
        public IEnumerator wobbleCoroutine;
        /// <summary>
        /// SmoothDamp velocity state, shared by the slow-down loop in MoveAround and the steering
        /// loop in FollowPath.
        /// </summary>
        public Vector2 speedLerp;

        public AnimalInstance(GameObject animal, Vector3 scale)
        {
            this.animal = animal;
            this.scale = scale;

            moveAroundCoroutine = null;
            wobbleCoroutine = null;
        }
    }

    List<AnimalInstance> animals = new List<AnimalInstance>(2);

    /// <summary>
    /// The integer values are written to the animator state and vertex animators: MoveAround writes
    /// 0 or 1 for idling, and FollowPath writes Moving (2).
    /// </summary>
    public enum AnimalAnimationStates
    {
        Idle0,
        Idle1,
        Moving,
    }

    protected override void Awake()
    {
        base.Awake();
        // Captured before any clones exist; it is the base for each instance's scale variation and
        // the value OnEnable restores.
        baseAnimalScale = AnimalRoot.transform.localScale;
    }

    bool started = false;
    protected void Start()
    {
        started = true;
        CharacterAnimator.InitHashes();

        if (tileView != null)
        {
            fieldView = tileView.ChunkView.FarmDataView.GetFieldView(animal.Field);

            var tilesPerAnimal = animal.Definition.TilesPerAnimal;
            // Lower quality levels raise tilesPerAnimal, which lowers the animal count: level 0
            // allows at most one animal per tile, and level 1 allows at most two.
            switch (QualitySettings.GetQualityLevel())
            {
                case 0:
                    tilesPerAnimal = Math.Max(1f, tilesPerAnimal);
                    break;
                case 1:
                    tilesPerAnimal = Math.Max(0.5f, tilesPerAnimal);
                    break;
                default:
                    break;
            }

            // Each tile spawns the integers between its own scaled start and the next tile's
            // scaled start. With tilesPerAnimal 0.5 and index 3, ceil(6)=6 and ceil(8)=8, so 2
            // animals. With 2.5 and index 1, ceil(0.4)=1 and ceil(0.8)=1, so 0 animals.
            int firstIndex = Mathf.CeilToInt((animal.FieldTileIndex) / tilesPerAnimal);
            int nextIndex = Mathf.CeilToInt((animal.FieldTileIndex + 1) / tilesPerAnimal);
            int instanceCount = nextIndex - firstIndex;
            // Starts at animals.Count, so an animal already created by OnMainTileChanged during
            // Init counts toward the total.
            for (int i = animals.Count; i < instanceCount; i++)
            {
                InstantiateAnimal();
            }
            DoWobbles(true);
        }

        // During Init, RefillEvent returned early because started was false; this call sizes the
        // trough now.
        if (animal != null && animal.IsMainTile)
            RefillEvent();
    }

    private void InstantiateAnimal() {

        GameObject instance = UnityEngine.Object.Instantiate(AnimalRoot, transform);
        // The random angle is multiplied by Rad2Deg because AngleAxis takes degrees.
        instance.transform.rotation = Quaternion.AngleAxis(GameMath.RandomAngle() * Mathf.Rad2Deg, Vector3.up);

        float animalSpawnAreaRadius = 0.5f;
        instance.transform.localPosition = GameMath._X0Y(GameMath.VectorFromAngle(GameMath.RandomAngle(), animalSpawnAreaRadius * GameMath.Random.NextFloat()));

        var instanceScaleVariation = animal.Definition.ScaleVariation;
        // The factor lies between 1 - ScaleVariation and 1 + ScaleVariation; for example, 0.1
        // gives 0.9 to 1.1 of baseAnimalScale.
        var instanceScale = baseAnimalScale * GameMath.Random.NextFloat(1f - animal.Definition.ScaleVariation, 1f + instanceScaleVariation);

        AnimalInstance anim = new AnimalInstance(instance, instanceScale);
        animals.Add(anim);

        anim.animator = instance.GetComponentInChildren<Animator>();
        // The random offset is replaced by the animator's own cycle offset when one is available,
        // so the vertex animators play in phase with it.
        float cycleOffset = UnityEngine.Random.value;
        if (anim.animator != null && gameObject.activeSelf)
            cycleOffset = CharacterAnimator.InitCycleOffset(anim.animator);

        anim.vertexAnimators = instance.GetComponentsInChildren<MilkVertexAnimation>();
        if (anim.vertexAnimators != null && anim.vertexAnimators.Length > 0)
        {
            foreach (var v in anim.vertexAnimators)
            {
                v.SetAnimationOffset(cycleOffset);
            }
        }

        anim.lod = instance.GetComponentInChildren<LODGroup>();
        anim.rb = instance.GetComponent<Rigidbody>();
        // A sleep threshold of 0 keeps the Rigidbody from sleeping, so velocity writes from the
        // coroutines always take effect.
        anim.rb.sleepThreshold = 0f;
        anim.rb.velocity = new Vector3(0f, -0.01f, 0f);
        // Coroutines cannot start on an inactive object; the handle stays null and OnEnable starts
        // the coroutine later.
        if (gameObject.activeSelf)
        {
            anim.moveAroundCoroutine = MoveAround(anim);
            StartCoroutine(anim.moveAroundCoroutine);
        }
        else
        {
            anim.moveAroundCoroutine = null;
        }
    }

    /// <summary>
    /// Restores each instance's varied scale, then runs one Wobble over the animator transform (or,
    /// failing that, the LOD transform) of each instance. Any earlier wobble is stopped first so
    /// two never run together.
    /// </summary>
    protected override void DoWobbles(bool value)
    {
        if (!started) return;
        if (wobbleCoroutine != null) StopCoroutine(wobbleCoroutine);
        transforms.Clear();
        foreach (AnimalInstance anim in animals)
        {
            anim.animal.transform.localScale = anim.scale;
            if (anim.animator != null)
                transforms.Add(new KeyValuePair<Transform, Vector3>(anim.animator.transform, Vector3.one));
            else if (anim.lod != null)
                transforms.Add(new KeyValuePair<Transform, Vector3>(anim.lod.transform, Vector3.one));
        }
        wobbleCoroutine = Wobble(transforms, value, gameObject);
        StartCoroutine(wobbleCoroutine);
    }

    /// <summary>
    /// Scatters each active instance to a new random spot and resets it to the unvaried
    /// baseAnimalScale until DoWobbles runs again. It then restarts the instance's wandering from
    /// animation state 0. The trough enumerator, if one exists, resumes from where it stopped.
    /// </summary>
    protected override void OnEnable()
    {
        base.OnEnable();

        foreach (AnimalInstance anim in animals)
        {
            if (anim.animal.activeSelf)
            {
                anim.animal.transform.localScale = baseAnimalScale;
                float animalSpawnAreaRadius = 0.5f;
                anim.animal.transform.localPosition = GameMath._X0Y(GameMath.VectorFromAngle(GameMath.RandomAngle(), animalSpawnAreaRadius * GameMath.Random.NextFloat()));

                if (anim.moveAroundCoroutine != null) StopCoroutine(anim.moveAroundCoroutine);
                if (anim.vertexAnimators != null && anim.vertexAnimators.Length > 0)
                {
                    foreach (var v in anim.vertexAnimators)
                    {
                        v.PlayAnimation(0);
                    }
                }
                anim.moveAroundCoroutine = MoveAround(anim);
                StartCoroutine(anim.moveAroundCoroutine);
            }
        }

        if (troughCoroutine != null)
        {
            StartCoroutine(troughCoroutine);
        }
    }

    /// <summary>
    /// Stops the wandering of active instances and nulls their handles, so a later ResetAnimals or
    /// OnEnable starts fresh enumerators.
    /// </summary>
    void OnDisable()
    {
        foreach (AnimalInstance anim in animals)
        {
            if (anim.animal != null && anim.animal.activeSelf && anim.moveAroundCoroutine != null)
            {
                StopCoroutine(anim.moveAroundCoroutine);
                anim.moveAroundCoroutine = null;
            }
        }
    }

    /// <summary>
    /// Subscribes to the model before base.Init. On the main tile, the trough and first animal are
    /// created here, but the trough is sized only once Start runs. The final call syncs the
    /// resource marker with the model's current state.
    /// </summary>
    public override void Init(FarmTileView tileView, Logic.Farm.FarmTileContents content)
    {
        animal = content as AnimalFieldContents;
        animal.OnMainTileChanged += OnMainTileChanged;
        animal.OnFieldChanged += OnFieldChanged;

        base.Init(tileView, content);

        if (animal.IsMainTile)
            OnMainTileChanged(animal.IsMainTile);
        
        animal.OnHarvest += HarvestEvent;
        animal.OnStateChange += StateChangeEvent;

        StateChangeEvent(animal.State);
    }

    /// <summary>
    /// Clearing fieldView makes each restarted MoveAround fetch the view of the new field after one
    /// frame.
    /// </summary>
    private void OnFieldChanged(AnimalField previousField, AnimalField newField)
    {
        fieldView = null;
        ResetAnimals();
    }

    /// <summary>
    /// Replaces every instance's wander coroutine with a fresh one. It is started only when active
    /// in the hierarchy; otherwise OnEnable starts another.
    /// </summary>
    void ResetAnimals()
    {
        foreach (var animal in animals)
        {
            if (animal.animal == null)
            {
                Debug.LogError("Animal is null!");
                continue;
            }

            if (animal.moveAroundCoroutine != null)
                StopCoroutine(animal.moveAroundCoroutine);

            animal.moveAroundCoroutine = MoveAround(animal);

            if (gameObject.activeInHierarchy)
                StartCoroutine(animal.moveAroundCoroutine);
        }
    }

    /// <summary>
    /// Runs forever: pick an idle animation, wait, damp the horizontal velocity toward zero, and
    /// then walk a path to a random cell. A FollowPath that aborts simply returns here.
    /// </summary>
    private IEnumerator MoveAround(AnimalInstance animal)
    {
        if (fieldView == null)
        {
            yield return null;
            fieldView = tileView.ChunkView.FarmDataView.GetFieldView(this.animal.Field);
        }

        while (true)
        {
            var startTime = Time.time;

            if (animal.animator != null || (animal.vertexAnimators != null && animal.vertexAnimators.Length > 0))
            {
                // Field size sets the chance of staying in state 0. One tile gives 0 and lerps to
                // 0.6, so state 1 has a 40% chance. Sixteen or more tiles give 1 and lerp to 0.95,
                // so state 1 has a 5% chance.
                float idleChance = Mathf.Clamp01((this.animal.Field.TileCount - 1) / 15f);
                idleChance = Mathf.Lerp(0.6f, 0.95f, idleChance);
                var idle = UnityEngine.Random.value > idleChance ? 1 : 0;

                if (animal.animator != null)
                    animal.animator.SetInteger(CharacterAnimator.STATE_HASH, idle);

                foreach (var v in animal.vertexAnimators)
                {
                    v.PlayAnimation(idle);
                }
            }

            // With WaitTime 4 the wait is 2 to 6 seconds; a 60-tile field doubles it to 4 to 12.
            var waitTime = this.WaitTime * 0.5f + UnityEngine.Random.value * this.WaitTime * 1f;
            waitTime *= GetWaitTimeFactor(fieldView.Field.Tiles.Count);

            // slow down
            while (Time.time - startTime < waitTime)
            {
                var velocity = animal.rb.velocity;
                var currentSpeedXZ = GameMath._XZ(velocity);
                if (currentSpeedXZ != Vector2.zero)
                {
                    // The 0.2 s smoothing applies to the XZ components only; vertical velocity is
                    // passed through so gravity is untouched.
                    currentSpeedXZ = Vector2.SmoothDamp(currentSpeedXZ, Vector2.zero, ref animal.speedLerp, 0.2f, 100f, Time.deltaTime);
                    animal.rb.velocity = GameMath.ToVector3XZ(currentSpeedXZ, velocity.y);
                }
                yield return null;
            }

            // Pathing is skipped while the cell paths are invalid or the field is empty. A target
            // equal to this tile skips walking, and the loop waits again.
            if (fieldView.CellPathsValid && this.animal.Field.Tiles.Count > 0)
            {
                // select random path within the field
                var tilePos = this.tileView.Tile.TileId;
                var destinationCell = fieldView.GetRandomPathTarget(tilePos);

                if (destinationCell != tilePos)
                    yield return FollowPath(animal, destinationCell);
            }
        }
    }

    /// <summary>
    /// Larger fields idle longer: 26–50 tiles gives 1.5x, 51–100 gives 2x, and more than 100 gives
    /// 3x.
    /// </summary>
    private static float GetWaitTimeFactor(int tileCount)
    {
        if (tileCount > 100)
            return 3f;
        else if (tileCount > 50)
            return 2f;
        else if (tileCount > 25)
            return 1.5f;
        else
            return 1f;
    }

    /// <summary>
    /// Walks tile by tile toward targetTile. Each leg aims at the next path tile's centre plus a
    /// random offset of up to 0.8 and ends within 0.6 of that point. The walk aborts when the paths
    /// become invalid or a single leg exceeds 10 seconds.
    /// </summary>
    private IEnumerator FollowPath(AnimalInstance animal, FarmTileId targetTile)
    {
        Transform animalTransform = animal.animal.transform;
        var rb = animal.rb;
        var farmData = tileView.ChunkView.FarmDataView.FarmData;
        var currentTile = FarmData.GetPosToTile(animalTransform.position);
        // One frame passes before steering starts, after currentTile has already been sampled.
        yield return null;

        if (currentTile != targetTile)
        {
            if (animal.animator != null)
                animal.animator.SetInteger(CharacterAnimator.STATE_HASH, (int)AnimalAnimationStates.Moving);
            if (animal.vertexAnimators != null)
            {
                foreach (var v in animal.vertexAnimators)
                {
                    v.PlayAnimation((int)AnimalAnimationStates.Moving);
                }
            }
        }

        while (currentTile != targetTile)
        {
            if (!fieldView.CellPathsValid) yield break;
            var nextTileInPath = fieldView.GetNextTileInPath(currentTile, targetTile);
            var nextPosition = GameMath._XZ(farmData.GetTile(nextTileInPath).WorldPosition) + GameMath.VectorFromAngle(GameMath.RandomAngle(), 0.8f * GameMath.Random.NextFloat());

            // follow path
            var startFollowTime = Time.time;
            var currentPosition = GameMath._XZ(animalTransform.position);
            while (Vector2.Distance(currentPosition, nextPosition) > 0.6f)
            {
                if (!fieldView.CellPathsValid || Time.time - startFollowTime > 10f) yield break;
                // With TurnSpeed 1.2 and a 0.02 s fixed step, each step closes 2.4% of the gap to
                // the travel direction.
                var rotation = Quaternion.Lerp(animalTransform.rotation, Quaternion.LookRotation(GameMath._X0Y(nextPosition - currentPosition)), TurnSpeed * Time.fixedDeltaTime);
                rb.MoveRotation(rotation);
                var velocity = rb.velocity;
                var walkVelocity = (nextPosition - currentPosition).normalized * WalkSpeed;
                // Uses fixedDeltaTime because the loop yields WaitForFixedUpdate, and the Y
                // velocity is kept unchanged.
                var currentSpeedXZ = Vector2.SmoothDamp(GameMath._XZ(velocity), walkVelocity, ref animal.speedLerp, 0.2f, 100f, Time.fixedDeltaTime);
                rb.velocity = new Vector3(currentSpeedXZ.x, velocity.y, currentSpeedXZ.y);
                yield return waitForFixed;
                currentPosition = GameMath._XZ(animalTransform.position);
            }

            // The tile is recomputed from the actual position, so the walk ends only once the body
            // really stands on the target tile.
            currentTile = FarmData.GetPosToTile(currentPosition);
        }
    }

    /// <summary>
    /// Same restart routine as ResetAnimals: a fresh MoveAround per instance, started only when
    /// active in the hierarchy.
    /// </summary>
    private void ResetAnimal()
    {
        foreach (var animal in animals)
        {
            if (animal.animal == null)
            {
                Debug.LogError("Animal is null!");
                continue;
            }

            if (animal.moveAroundCoroutine != null)
                StopCoroutine(animal.moveAroundCoroutine);

            animal.moveAroundCoroutine = MoveAround(animal);

            if (gameObject.activeInHierarchy)
                StartCoroutine(animal.moveAroundCoroutine);
        }
    }

    /// <summary>
    /// Does nothing before Start or without a trough. When active, it restarts the grow animation;
    /// when inactive, it snaps the trough to its target scale.
    /// </summary>
    private void RefillEvent()
    {
        if (!started)
            return;

        if (trough == null)
            return;

        if (troughCoroutine != null)
            StopCoroutine(troughCoroutine);

        if (gameObject.activeInHierarchy)
        {
            troughCoroutine = animateTroughSize();
            StartCoroutine(troughCoroutine);
        }
        else
        {
            trough.transform.localScale = GetTroughScale();
        }
    }

    /// <summary>
    /// Fill 0 gives (0.4, 0.1, 0.4). Fill 0.2 gives y = 0.5 and x = z = 0.52. Height reaches 1 at a
    /// fill of 0.4, while the width keeps growing to 1 at full.
    /// </summary>
    private Vector3 GetTroughScale()
    {
        Vector3 targetScale = Vector3.one;
        targetScale.x = animal.Field.FillProgress(animal.Definition, false);
        targetScale.y = Mathf.Max(0.1f, Mathf.Clamp01(targetScale.x / 0.4f));
        targetScale.x = Mathf.Lerp(0.4f, 1f, targetScale.x);
        targetScale.z = targetScale.x;

        return targetScale;
    }

    /// <summary>
    /// Loops until the trough is destroyed: eases toward the current target, snaps once close,
    /// waits 1–2 s, then re-reads the fill.
    /// </summary>
    private IEnumerator animateTroughSize()
    {
        Vector3 targetScale = Vector3.one;
        float progress = 0;

        while (true)
        {
            if (trough == null)
                yield break;

            targetScale = GetTroughScale();

            float lastTimeSinceStart = Time.time;

            while ((trough.transform.localScale - targetScale).sqrMagnitude > 0.001f)
            {
                // progress is the frame's delta time, so at 60 fps about 13% of the remaining gap
                // closes each frame.
                progress = Time.time - lastTimeSinceStart;
                lastTimeSinceStart = Time.time;
                trough.transform.localScale = Vector3.Lerp(trough.transform.localScale, targetScale, progress * 8);
                yield return null;

                if (trough == null)
                    yield break;
            }

            trough.transform.localScale = targetScale;
            yield return new WaitForSeconds(UnityEngine.Random.value + 1f);
        }
    }

    /// <summary>
    /// Gaining the main tile creates the trough once and subscribes to refills, so the subscription
    /// is not duplicated while a trough exists. It also ensures at least one animal. Losing the
    /// main tile stops the animation, destroys the trough and unsubscribes.
    /// </summary>
    void OnMainTileChanged(bool isMainTile)
    {
        if (isMainTile)
        {
            if (trough == null)
            {
                InstantiateTrough();
                animal.Field.OnRefill += RefillEvent;

                //we need to refresh the troughSize when we reclaim the maintile, but the field is still refilled.
                RefillEvent();
            }

            if (animals.Count == 0)
                InstantiateAnimal();
        }
        else
        {
            if (troughCoroutine != null)
                StopCoroutine(troughCoroutine);
            Destroy(trough);
            trough = null;
            animal.Field.OnRefill -= RefillEvent;
        }
    }

    private void InstantiateTrough()
    {
        var asset = ShopManager.LoadResourceGameObject("base", "AnimalTrough", string.Empty);
        trough = UnityEngine.Object.Instantiate(asset, this.transform);
        trough.transform.localRotation = Quaternion.AngleAxis(UnityEngine.Random.value * Mathf.PI * 2, Vector3.up);
        // Starts at zero scale, so the first RefillEvent grows the trough from nothing.
        trough.transform.localScale = Vector3.zero;
    }

    private void StateChangeEvent(Logic.Farm.Contents.AnimalFieldContents.AnimalState state)
    {
        if (ResourceRoot == null) return;
        // Each state change adds a random yaw to the marker's current rotation.
        ResourceRoot.transform.rotation = Quaternion.AngleAxis(UnityEngine.Random.value * 360f, Vector3.up) * ResourceRoot.transform.rotation;
        ResourceRoot.gameObject.SetActive(state == Logic.Farm.Contents.AnimalFieldContents.AnimalState.ReadyToHarvest);
    }

    private void HarvestEvent(bool isSuperHarvest)
    {
        // Skips the harvest effect while the view is inactive in the hierarchy.
        if (!gameObject.activeInHierarchy)
            return;

        InstantiateHarvestFX(animal.Definition, transform, isSuperHarvest);
    }
}
