/*
 * Shows the fish of one pond tile: Start spawns a share of the pond's fish under this view, and
 * each fish runs its own MoveAround coroutine that swims it along paths between pond tiles or in
 * short loops inside its current tile. Swimming uses smoothed turning, a speed that drops while
 * the fish faces away from its goal, and a cosine bob around BasePosY. Pond events reset the fish
 * or spawn harvest effects, and the view moves its pond handlers across when the tile changes
 * pond. Init must run before Start, because Start reads the pond set there.
 */
using HarvestMoon;
using Logic.Farm;
using Logic.Farm.Contents;
using Lorrevia.Utils;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

partial class PondContentsView : FarmTileContentsView
{
    /// <summary>
    /// Each fish's transform paired with its rest scale, rebuilt by DoWobbles and passed to Wobble.
    /// </summary>
    private List<KeyValuePair<Transform, Vector3>> transforms;
    private Vector3 baseAnimalScale;
    public GameObject Animal;
    public float WalkSpeed = 0.75f;
	[Tooltip("Base Y position of the fish")]
    public float BasePosY;
	[Tooltip("Wavy Y movement while advancing")]
    public float OffsetY = 0.1f;
	[Tooltip("Frequence of the Y Offset wave movement")]
    public float OffsetYFrequency = 1.2f;
    public float TurnLerp = 0.2f;
    public float TurnSpeed = 90f;
    public float MinSpeedFactor = 0.2f;
    [Tooltip("Speed damping time (higher -> smoother)")]
    public float SpeedLerp = 0.2f;
    
    [Header("Idle Variation Anim")]
    public float MinIdleVariationTime;
    public float MaxIdleVariationTime;
    
    private partial class AnimalInstance
    {
		/// <summary>
		/// Rest scale for this fish; OnEnable and DoWobbles restore it.
		/// </summary>
		public Vector3 scale;
		public GameObject animal;
        public IEnumerator moveAroundCoroutine;
        public IEnumerator wobbleCoroutine;
		public Animator animator;
		public MilkVertexAnimation[] vertexAnimators;
		public float nextIdleVariation;

		/// <summary>
		/// Smoothed speed multiplier; speedLerp and angleLerp are the velocity state that
		/// SmoothDamp and SmoothDampAngle carry between frames.
		/// </summary>
		public float speedFactor;
		public float speedLerp;
		public float angleLerp;

		public AnimalInstance(GameObject animal, Vector3 scale)
		{
			this.animal = animal;
            this.scale = scale;
			moveAroundCoroutine = null;
            wobbleCoroutine = null;
			nextIdleVariation = 0f;
		}
	}

	private PondContents pond;
	private PondView pondView;
	/// <summary>
	/// Phase of the vertical bob, drawn once in Start, so all fish of this view bob in step.
	/// </summary>
	private float randomOffset;
	private List<AnimalInstance> animals = new List<AnimalInstance>(2);
    /// <summary>
    /// Set only after Start has spawned fish; until then DoWobbles does nothing.
    /// </summary>
    private bool started = false;
	
    public PondContentsView()
    {
        transforms = new List<KeyValuePair<Transform, Vector3>>(2);
	}
	
	protected override void Awake()
    {
        base.Awake();
        baseAnimalScale = Animal.transform.localScale;
    }

    protected void Start()
    {
        // Hashes are set up here before the loop and CheckIdleVariation use CharacterAnimator
        // values.
        CharacterAnimator.InitHashes();
        randomOffset = GameMath.Random.NextFloat(OffsetYFrequency);
        if(tileView != null)
        {
            pondView = tileView.ChunkView.FarmDataView.GetPondView(this.pond.Pond);

			float tilesPerFish = pond.Definition.TilesPerFish;
			if (QualitySettings.GetQualityLevel() == 0)
			{
				// At the lowest quality level this allows at most one fish per tile.
				tilesPerFish = Math.Max(1, tilesPerFish);
			}

            // Each tile takes the fish whose running index falls in its slice of the pond.
            // Example: with TilesPerFish 2, tile 0 gets ceil(0.5)-ceil(0)=1 fish and tile 1 gets
            // ceil(1)-ceil(0.5)=0. With 0.5, tile 0 gets ceil(2)-ceil(0)=2 fish, cut to 1 at
            // quality 0.
            int startAnimalTileIndex = (int)Mathf.CeilToInt(pond.PondTileIndex / tilesPerFish);
			int endAnimalTileIndex = (int)Mathf.CeilToInt((pond.PondTileIndex + 1) / tilesPerFish);
			int fishes = endAnimalTileIndex - startAnimalTileIndex;

            for(int i = 0; i < fishes; i++)
            {
                var animal = GameObject.Instantiate(Animal, transform);
                animal.transform.rotation = Quaternion.AngleAxis(GameMath.RandomAngle() * Mathf.Rad2Deg, Vector3.up);
                
                float radius = 0.5f;
                // Starting point lies within 0.5 units of the view's origin, at the base height.
                var pos = GameMath._X0Y(GameMath.VectorFromAngle(GameMath.RandomAngle(), radius * GameMath.Random.NextFloat()));
                pos.y = BasePosY;
                animal.transform.localPosition = pos;

                Vector3 scale = baseAnimalScale * GameMath.Random.NextFloat(1f - pond.Definition.ScaleVariation, 1f + pond.Definition.ScaleVariation);
                var animalInstance = new AnimalInstance(animal, scale);
                animalInstance.nextIdleVariation = Time.time + Mathf.Lerp(MinIdleVariationTime, MaxIdleVariationTime, UnityEngine.Random.value);

                // This local hides the bob phase field; it only offsets the animation cycles,
                // taken from the Animator when one exists and the object is active.
                var randomOffset = UnityEngine.Random.value;
                animalInstance.animator = animal.GetComponentInChildren<Animator>();
                if (animalInstance.animator != null && gameObject.activeSelf)
                {
                    randomOffset = CharacterAnimator.InitCycleOffset(animalInstance.animator);
                }

                animalInstance.vertexAnimators = animal.GetComponentsInChildren<MilkVertexAnimation>();
                if (animalInstance.vertexAnimators != null && animalInstance.vertexAnimators.Length > 0)
                {
                    foreach (var anim in animalInstance.vertexAnimators)
                    {
                        anim.SetAnimationOffset(randomOffset);
                    }
                }

                animals.Add(animalInstance);

                animalInstance.moveAroundCoroutine = MoveAround(animalInstance);
                StartCoroutine(animalInstance.moveAroundCoroutine);
            }

            started = true;
            // Wobbles start only after every fish exists, since DoWobbles reads the full list.
            DoWobbles(true);
        }
    }

    /// <summary>
    /// Runs after a pond change or tile removal: each fish is moved back near the view's origin and
    /// gets a new MoveAround. When inactive, the coroutine is only stored, and OnEnable starts it.
    /// </summary>
    private void ResetFish()
    {
        foreach (var animalInstance in animals)
        {
            float radius = 0.5f;
            var pos = GameMath._X0Y(GameMath.VectorFromAngle(GameMath.RandomAngle(), radius * GameMath.Random.NextFloat()));
            pos.y = BasePosY;

            if (animalInstance.animal == null)
            {
                Debug.LogError("Animal is null!");
                continue;
            }

            animalInstance.animal.transform.localPosition = pos;

            // Stops the old path loop so two loops never drive the same fish.
            if (animalInstance.moveAroundCoroutine != null)
                StopCoroutine(animalInstance.moveAroundCoroutine);

            animalInstance.moveAroundCoroutine = MoveAround(animalInstance);

            if (gameObject.activeInHierarchy)
            {
                StartCoroutine(animalInstance.moveAroundCoroutine);
                // Runs once per fish, and each call restarts the wobble for the whole list.
                DoWobbles(true);
            }
        }
    }

    protected override void OnEnable()
    {
        base.OnEnable();

        foreach (var animalInstance in animals)
        {
            // Sets each fish back to its stored scale before movement resumes.
            animalInstance.animal.transform.localScale = animalInstance.scale;

            if (animalInstance.moveAroundCoroutine != null)
                StartCoroutine(animalInstance.moveAroundCoroutine);

            if (animalInstance.vertexAnimators != null && animalInstance.vertexAnimators.Length > 0)
            {
                foreach (var anim in animalInstance.vertexAnimators)
                {
                    anim.PlayAnimation((int)MilkVertexAnimation.VertexAnimationType.Idle);
                }
            }
        }
    }

    protected override void DoWobbles(bool value)
    {
        if (!started)
            return;

        // Only one wobble coroutine runs at a time.
        if (wobbleCoroutine != null)
            StopCoroutine(wobbleCoroutine);

        transforms.Clear();

        foreach (var animalInstance in animals)
        {
            // Each fish is set to its rest scale before the pairs are handed to Wobble.
            animalInstance.animal.transform.localScale = animalInstance.scale;
            transforms.Add(new KeyValuePair<Transform, Vector3>(animalInstance.animal.transform, animalInstance.scale));
        }

        wobbleCoroutine = Wobble(transforms, value, gameObject);
        StartCoroutine(wobbleCoroutine);
    }

    private IEnumerator MoveAround(AnimalInstance animal)
    {
        // pondView is null after a pond change, so the lookup is retried once per frame until the
        // new view exists.
        while (pondView == null)
        {
            yield return null;

            pondView = tileView.ChunkView.FarmDataView.GetPondView(this.pond.Pond);
        }

        var farmData = tileView.ChunkView.FarmDataView.FarmData;

        while (true)
        {
            var currentTile = FarmData.GetPosToTile(animal.animal.transform.position);

            // Single-tile ponds, or tiles without valid paths, only loop in place. Otherwise a
            // random path target is chosen, and picking the current tile also falls back to
            // looping.
            if (pond.Pond.Tiles.Count > 1 && pondView.CellPathsValid(currentTile))
            {
                var target = pondView.GetRandomPathTarget(currentTile);
                if (target != currentTile)
                {
                    yield return FollowPath(animal, target);
                }
                else
                {
                    yield return DoCircles(animal);
                }
            }
            else
            {
                yield return DoCircles(animal);
            }

            // Makes each pass take at least one frame, even when the leg above ends at once.
            yield return null;
        }
    }

    /// <summary>
    /// Swims to a random point within 0.5 units of the current tile's center and ends once within
    /// 0.2 units in the horizontal plane.
    /// </summary>
    private IEnumerator DoCircles(AnimalInstance animal)
    {
        var transform = animal.animal.transform;

        var farmData = tileView.ChunkView.FarmDataView.FarmData;

        var currentTile = FarmData.GetPosToTile(transform.position);

        float radius = 0.5f;
        Vector3 dest = GameGlobals.GetTilePosition(currentTile, farmData.GetTileHeight(currentTile)) + GameMath._X0Y(GameMath.VectorFromAngle(GameMath.RandomAngle(), radius * GameMath.Random.NextFloat()));
		Vector3 pos = transform.position;

		while (Vector2.Distance(GameMath._XZ(pos), GameMath._XZ(dest)) > 0.2f)
        {
			Vector2 delta = GameMath._XZ(dest - pos);
			float targetAngle = GameMath.VectorAngle(delta) * Mathf.Rad2Deg;
			float currentAngle = GameMath.VectorAngle(GameMath._XZ(transform.forward)) * Mathf.Rad2Deg;
			// Turns toward the goal at no more than TurnSpeed degrees per second, easing over
			// TurnLerp seconds.
			currentAngle = Mathf.SmoothDampAngle(currentAngle, targetAngle, ref animal.angleLerp, TurnLerp, TurnSpeed, Time.deltaTime);

			Vector2 currentDir = GameMath.VectorFromAngle(currentAngle * Mathf.Deg2Rad);
			transform.rotation = Quaternion.LookRotation(GameMath._X0Y(currentDir), Vector3.up);

            float dot = Vector2.Dot(delta.normalized, currentDir);
            // The signed square of the facing alignment, floored at MinSpeedFactor. Example: dot
            // 0.5 gives 0.25, while dot -0.5 gives -0.25, raised to the floor, so a fish facing
            // away moves slowly forward and never backwards.
            var targetFactor = Math.Max(MinSpeedFactor, dot * dot * Mathf.Sign(dot));
            animal.speedFactor = Mathf.SmoothDamp(animal.speedFactor, targetFactor, ref animal.speedLerp, SpeedLerp);

            CheckIdleVariation(animal);

			// Moves along the facing direction, not straight at the goal, so the fish curves while
			// turning.
			transform.position = pos + (GameMath._X0Y(currentDir) * WalkSpeed * animal.speedFactor * Time.deltaTime);
			var localPos = transform.localPosition;
			// Height is replaced with a cosine bob of amplitude OffsetY around BasePosY in local
			// space.
			localPos.y = BasePosY + Mathf.Cos(Time.time * OffsetYFrequency + randomOffset) * OffsetY;
			transform.localPosition = localPos;
            yield return null;

			pos = transform.position;
        }
    }

    private void CheckIdleVariation(AnimalInstance animal)
    {
        // A MaxIdleVariationTime of zero or less turns variations off. Otherwise, once the due
        // time passes, the next one is set a random delay between the min and max times ahead.
        if (MaxIdleVariationTime > 0f && animal.nextIdleVariation < Time.time)
        {
            animal.nextIdleVariation = Time.time + Mathf.Lerp(MinIdleVariationTime, MaxIdleVariationTime, UnityEngine.Random.value);

            if (animal.animator != null)
            {
                animal.animator.SetTrigger(CharacterAnimator.TRIGGER_HASH);
            }

            if (animal.vertexAnimators != null)
            {
                foreach (var anim in animal.vertexAnimators)
                {
                    anim.PlayAnimation((int)MilkVertexAnimation.VertexAnimationType.Variation);
                }
            }
        }
    }

    /// <summary>
    /// Moves tile by tile toward targetTile, aiming each leg at a random point within 0.5 units of
    /// the next tile on the path. Stops early once the current tile's paths become invalid.
    /// </summary>
    private IEnumerator FollowPath(AnimalInstance animal, FarmTileId targetTile)
    {
        var transform = animal.animal.transform;

        var farmData = tileView.ChunkView.FarmDataView.FarmData;

        var currentTile = FarmData.GetPosToTile(transform.position);

        while (currentTile != targetTile)
        {
            if (!pondView.CellPathsValid(currentTile))
                yield break;

            var nextTile = pondView.GetNextTileInPath(currentTile, targetTile);

			float radius = 0.5f;
			Vector3 dest = GameGlobals.GetTilePosition(nextTile, farmData.GetTileHeight(nextTile)) + GameMath._X0Y(GameMath.VectorFromAngle(GameMath.RandomAngle(), radius * GameMath.Random.NextFloat()));
			Vector3 pos = transform.position;

            while (Vector2.Distance(GameMath._XZ(pos), GameMath._XZ(dest)) > 0.2f)
            {
                // Paths can become invalid during a leg, so validity is checked every frame.
                if (!pondView.CellPathsValid(currentTile))
                    yield break;

                var deltaV3 = dest - pos;
                Vector2 delta = new Vector2(deltaV3.x, deltaV3.z);
                float targetAngle = GameMath.VectorAngle(ref delta) * Mathf.Rad2Deg;
                float currentAngle = GameMath.VectorAngle(GameMath._XZ(transform.forward)) * Mathf.Rad2Deg;
                currentAngle = Mathf.SmoothDampAngle(currentAngle, targetAngle, ref animal.angleLerp, TurnLerp, TurnSpeed, Time.deltaTime);

                transform.rotation = Quaternion.LookRotation(GameMath._X0Y(GameMath.VectorFromAngle(currentAngle * Mathf.Deg2Rad)), Vector3.up);

                Vector2 currentDir = GameMath.VectorFromAngle(currentAngle * Mathf.Deg2Rad);

                float dot = Vector2.Dot(delta.normalized, currentDir);
                var targetFactor = Math.Max(MinSpeedFactor, dot * dot * Mathf.Sign(dot));
                animal.speedFactor = Mathf.SmoothDamp(animal.speedFactor, targetFactor, ref animal.speedLerp, SpeedLerp);

                CheckIdleVariation(animal);

                Vector3 forward = GameMath._X0Y(currentDir);
                transform.position = pos + forward * WalkSpeed * animal.speedFactor * Time.deltaTime;

                var localPos = transform.localPosition;
                localPos.y = BasePosY + Mathf.Cos(Time.time * OffsetYFrequency + randomOffset) * OffsetY;
                transform.localPosition = localPos;
                yield return null;

                pos = transform.position;
            }

            // The tile is read from the position after each leg, since the random goal point may
            // not land on the tile that was planned.
            currentTile = FarmData.GetPosToTile(transform.position);
        }
    }

    public override void Init(FarmTileView tileView, FarmTileContents content)
    {
        this.pond = content as PondContents;
        this.pondView = tileView.ChunkView.FarmDataView.GetPondView(this.pond.Pond);

		// Subscribed before base.Init; the pond's harvest and update events are subscribed after
		// it.
		this.pond.OnPondChanged += Pond_OnPondChanged;

		base.Init(tileView, content);

		pond.Pond.OnHarvest += Pond_OnHarvest;
        pond.Pond.OnUpdated += Pond_OnUpdated;
    }

	/// <summary>
	/// Moves the harvest and update handlers from the old pond to the new one. Clearing pondView
	/// makes MoveAround look up the new pond's view, and ResetFish restarts the fish.
	/// </summary>
	private void Pond_OnPondChanged(Pond previousPond, Pond newPond)
	{
		previousPond.OnHarvest -= Pond_OnHarvest;
        previousPond.OnUpdated -= Pond_OnUpdated;
		newPond.OnHarvest += Pond_OnHarvest;
        newPond.OnUpdated += Pond_OnUpdated;
		pondView = null;
		ResetFish();
	}

	protected override void OnDestroy()
    {
        base.OnDestroy();

        if (pond != null)
        {
			pond.OnPondChanged -= Pond_OnPondChanged;
			pond.Pond.OnHarvest -= Pond_OnHarvest;
            pond.Pond.OnUpdated -= Pond_OnUpdated;
        }
    }

    private void Pond_OnUpdated(bool removedTiles)
    {
        // Only tile removal resets the fish; other updates leave them swimming.
        if (removedTiles)
            ResetFish();
    }

    private void Pond_OnHarvest(PlayerScript player, bool isSuperHarvest)
    {
        if (!gameObject.activeInHierarchy)
            return;

        if (player == null)
            return;

        // Pond events reach the views of the pond's tiles, so the effect is only spawned by the
        // view whose tile the harvesting player stands on.
        var tile = FarmData.GetPosToTile(player.transform.position);
        if (TileView.Tile.TileId == tile)
        {
            InstantiateHarvestFX(pond.ShopItemDefinition, transform, isSuperHarvest);
        }
    }
}
