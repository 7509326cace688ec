using System.Collections;
using UnityEngine;
using Logic.Farm.House.Furniture;

/// <summary>
/// Base building constructed by the player from the furniture catalog
/// </summary>
public abstract partial class BaseFurnitureView : MonoBehaviour
{
    private Vector3 baseScale;
    /// <summary>
    /// Set from Init; null until Init runs, so OnDestroy and the moved handler rely on Init having
    /// been called.
    /// </summary>
    BaseFurniture baseFurniture;
    HouseDataView houseDataView;
    IEnumerator wobbleCoroutine;

    [Header("Base Building Properties")]
    public bool Wobble = true;

    public bool DisableCollisionOnPlacement = true;

    /// <summary>
    /// Gets the data object attached to this view.
    /// </summary>
    /// <value>The building.</value>
    public BaseFurniture BaseFurniture { get { return baseFurniture; } }

    /// <summary>
    /// Gets the host dataview
    /// </summary>
    /// <value>The building.</value>
    public HouseDataView HouseDataView { get { return houseDataView; } }

    protected virtual void Awake()
    {
        // Keeps the prefab's authored scale so OnEnable can restore it if a wobble was cut off
        // mid-animation by disabling.
        baseScale = transform.localScale;
    }

    void OnEnable()
    {
        transform.localScale = baseScale;
    }

    /// <summary>
    /// Start this building.
    /// </summary>
    /// <param name="data">Parent data object.</param>
    /// <param name="building">Building.</param>
    public virtual void Init(HouseDataView farmDataView, BaseFurniture building)
	{
		baseFurniture = building;
		houseDataView = farmDataView;
		
		if(building != null)
		{
            if(building.Rotation != 0)
            {
                // Rotation counts quarter turns; negated so a positive step turns the model the
                // other way round Y, e.g. Rotation 1 gives -90 degrees.
                transform.localRotation = Quaternion.AngleAxis(-building.Rotation * 90, Vector3.up);
            }
			// Balanced by the unsubscribe in OnDestroy; re-running Init on the same object would
			// subscribe twice.
			building.OnMoved += Building_OnMoved;
		}
		
		if(farmDataView != null)
		{
			// Wobble animates from unit scale, so scale is forced to one before it starts rather
			// than using the authored scale.
			transform.localScale = Vector3.one;
			if(Wobble) DoWobbles(true);
		}
		
		// check player collision
		if(DisableCollisionOnPlacement && building != null) 
		{
            var player = StageScript.Instance.LocalPlayer;
			// StartCoroutine fails on an inactive object, hence the activeInHierarchy guard.
			if (player != null && gameObject.activeInHierarchy) StartCoroutine(CheckPlayerCollision(player));
		}
	}
	
	/// <summary>
	/// Trigger wobbling animation (normal scale => scale up => scale down => normal scale)
	/// </summary>
	/// <param name="value">If set to <c>true</c> value.</param>
	protected void DoWobbles(bool value)
	{
        // Stop wobbling if it's doing it.
        if (wobbleCoroutine != null)
        {
            // Stopping the previous wobble first prevents two coroutines fighting over the same
            // transform scale.
            StopCoroutine(wobbleCoroutine);
        }
        // Wobble dat thing.
        wobbleCoroutine = FarmTileContentsView.Wobble(transform, value, gameObject);
        StartCoroutine(wobbleCoroutine);
	}
	
	protected virtual void OnDestroy()
    {
		// Unsubscribe events only if we actually have something to subscribe to
		if(baseFurniture != null)
            baseFurniture.OnMoved -= Building_OnMoved;
    }

    /// <summary>
    /// Raises the building moved event.
    /// </summary>
    /// <param name="building">Building.</param>
    protected virtual void Building_OnMoved(BaseFurniture building)
    {
        var position = transform.position;

        // Snaps to the data's new position and rotation; the local captured above is not used
        // afterwards.
        transform.position = baseFurniture.WorldPosition;
        transform.localRotation = Quaternion.AngleAxis(-baseFurniture.Rotation * 90, Vector3.up);

        if (gameObject.activeInHierarchy)
        {
            transform.localScale = Vector3.one;
            if (Wobble)
            {
                if (wobbleCoroutine != null)
                {
                    StopCoroutine(wobbleCoroutine);
                }
                wobbleCoroutine = FarmTileContentsView.Wobble(transform, true, gameObject);
                StartCoroutine(wobbleCoroutine);
            }

            if (DisableCollisionOnPlacement)
            {
                LocalPlayerScript player = StageScript.Instance.LocalPlayer;
                if (player != null && gameObject.activeInHierarchy) StartCoroutine(CheckPlayerCollision(player));
            }
        }
    }

	protected virtual void Start()
	{
		// initialize animator hashes
		Animator[] animators = GetComponentsInChildren<Animator>();
		// Hashes are set before per-animator offsets are applied, since the offset setup runs
		// after them.
		CharacterAnimator.InitHashes();
		foreach(Animator animator in animators) { CharacterAnimator.InitCycleOffset(animator); }
	}

	/// <summary>
	/// Turns the item's colliders off so a newly placed or moved item cannot shove the player, then
	/// polls every frame until the player is clear of both the item's tile area and its collider
	/// shapes before turning them back on.
	/// </summary>
	IEnumerator CheckPlayerCollision(LocalPlayerScript player)
	{
		// disable collisions
		if(player != null)
		{
			var colliders = GetComponentsInChildren<Collider>();
			if(colliders != null && colliders.Length > 0)
			{
				var playerCollider = player.GetComponent<SphereCollider>();

				for(int i=0; i<colliders.Length; i++)
					colliders[i].enabled = false;

				// Grace period before the first overlap test, giving the wobble and the player's
				// movement time to settle.
				yield return new WaitForSeconds(0.7f);

				// check for collision
				bool isColliding = false;
				do
				{
					isColliding = false;

					if (baseFurniture.InsideArea(player.CurrentHouseTileId))
					{
						isColliding = true;
					}
					else
					{
						// ComputePenetration needs both colliders enabled; each is enabled only
						// for its own test and switched off again.
						playerCollider.enabled = true;

						for (int i = 0; i < colliders.Length; i++)
						{
							colliders[i].enabled = true;

							Vector3 dir;
							float dist;

							// Uses each collider's current pose, so overlap is judged where the
							// player stands this frame.
							bool colliding = Physics.ComputePenetration(playerCollider, player.transform.position, player.transform.rotation,
								colliders[i], colliders[i].transform.position, colliders[i].transform.rotation, out dir, out dist);

							colliders[i].enabled = false;

							if (colliding)
							{
								isColliding = true;
								break;
							}
						}

						// Leaves the player's sphere collider disabled after each test.
						playerCollider.enabled = false;
					}

					// Waits a frame between checks; the loop has no timeout and ends only once the
					// player is clear.
					if (isColliding) yield return null;

				} while (isColliding);


				// Colliders come back on only after a pass with no overlap.
				for (int i=0; i<colliders.Length; i++)
					colliders[i].enabled = true;
			}
		}
	}
	
	// Static Methods: ---------------------------------------------------------------------------------------

	/// <summary>
	/// Initializes a new instance of the <see cref="BaseFurnitureView"/> class. "Factory method". 
	/// </summary>
	/// <param name="data">Data.</param>
	/// <param name="building">Building.</param>
	public static BaseFurnitureView Create(HouseDataView data, BaseFurniture building) 
	{
		// Returns null when the definition has no prefab; callers must cope with a null view.
		GameObject prefab = ShopManager.GetPrefab(building.Definition);
		
		if (prefab != null) 
		{
			GameObject obj = Instantiate<GameObject>(prefab, data.FurnitureRoot.transform);
			obj.transform.position = building.WorldPosition;
            obj.transform.localRotation = Quaternion.AngleAxis(-building.Rotation * 90, Vector3.up);

            var view = obj.GetComponent<BaseFurnitureView>();
			
			if(view == null)
			{
				Debug.LogWarning("No 'BaseFurnitureView' found in item " + building.Id + " " + obj.name);
				return null;
			}
			
			// Init is called only when the component was found; otherwise null was returned above.
			view.Init(data, building);
			
			return view;
		}
		
		return null;
	}
}
