/*
 * Base view for placed farm buildings. Init binds the logic building and subscribes to its OnMoved
 * event. When AutoDisable is set, Init also hides the object and registers it by position with the
 * farm's AutoDisabler, which later calls SetEnabled to show or hide it, optionally through a
 * wobble. A move re-applies position and quarter-turn rotation, moves the disabler entry, and
 * reruns the wobble and the player-collision check. That check keeps the building's colliders off
 * while the local player overlaps it, so a building placed on the player does not push them.
 * Create instantiates the definition's prefab and runs Init.
 */
using System.Collections;
using Logic.Farm.Buildings;
using UnityEngine;

public abstract class BaseBuildingView : NightLightsView, AutoDisabler.IAutoDisable {
	/// <summary>
	/// Captured in Awake and restored in OnEnable, so reactivation starts from the prefab's scale
	/// whatever scale a stopped wobble left behind.
	/// </summary>
	private Vector3 baseScale;

	[Header("Base Building Properties")]
    public bool Wobble = true;

    public bool AutoDisable = true;

	public bool DisableCollisionOnPlacement = true;

	Logic.Farm.Buildings.BaseBuilding baseBuilding;
	public Logic.Farm.Buildings.BaseBuilding BaseBuilding {
		get {
			return baseBuilding;
		}
	}

	FarmDataView farmDataView;
	public FarmDataView FarmDataView {
		get {
			return farmDataView;
		}
	}

	protected override void Awake() {
		baseScale = transform.localScale;
		base.Awake();
	}

	void OnEnable() {
		transform.localScale = baseScale;
	}

	public virtual void Init(FarmDataView farmDataView, Logic.Farm.Buildings.BaseBuilding building) {
		this.baseBuilding = building;
		this.farmDataView = farmDataView;

		if(building != null) {
			building.OnMoved += Building_OnMoved;
		}

		// The object starts inactive; from then on the AutoDisabler, keyed by this position,
		// decides when it appears.
		if(farmDataView != null && AutoDisable) {
			gameObject.SetActive(false);
			farmDataView.AutoDisabler.AddItem(transform.position, this);
		}

		if(DisableCollisionOnPlacement && building != null) {
			CheckPlayerCollision();
		}
	}

	/// <summary>
	/// Restarts the check from scratch. It starts only when a local player exists and the object is
	/// active, since Unity cannot start coroutines on inactive objects. StageScript.Instance must
	/// be set here.
	/// </summary>
	protected void CheckPlayerCollision() {
		if(playerCollisionCoroutine != null) {
			StopCoroutine(playerCollisionCoroutine);
		}

		LocalPlayerScript player = StageScript.Instance.LocalPlayer;
		if(player != null && gameObject.activeInHierarchy) {
			playerCollisionCoroutine = CheckPlayerCollision(player, gameObject);
			StartCoroutine(playerCollisionCoroutine);
		}
	}


	/// <summary>
	/// Starts false, which matches the inactive state set in Init, so a first SetEnabled(false)
	/// does nothing.
	/// </summary>
	bool targetEnabledValue;

	/// <summary>
	/// Repeated calls with the same value are ignored, so a running wobble is not restarted. On
	/// disable the object is deactivated here only when it does not wobble, which leaves the
	/// wobble free to hide it.
	/// </summary>
	void AutoDisabler.IAutoDisable.SetEnabled(bool value) {
		if(targetEnabledValue == value) {
			return;
		}
		targetEnabledValue = value;
		transform.localScale = Vector3.one;
		if(value || !Wobble) {
			gameObject.SetActive(value);
		}

		if(Wobble) {
			DoWobbles(value);
		}
	}

	IEnumerator wobbleCoroutine;

	protected void DoWobbles(bool value) {
		if(wobbleCoroutine != null) {
			StopCoroutine(wobbleCoroutine);
		}
		wobbleCoroutine = FarmTileContentsView.Wobble(transform, value, gameObject);
		StartCoroutine(wobbleCoroutine);
	}

	protected override void OnDestroy() {
		if(baseBuilding != null) {
			baseBuilding.OnMoved -= Building_OnMoved;
			farmDataView.AutoDisabler.RemoveItem(transform.position, this);
		}
		base.OnDestroy();
	}

	protected virtual void Building_OnMoved(Logic.Farm.Buildings.BaseBuilding building) {
		// The old position is needed because the AutoDisabler entry is keyed by position.
		var lastPosition = transform.position;
		transform.position = baseBuilding.WorldPosition;
		// Rotation counts quarter turns, negated about the up axis; for example, Rotation 1 gives
		// -90 degrees and Rotation 2 gives -180.
		transform.localRotation = Quaternion.AngleAxis(-baseBuilding.Rotation * 90, Vector3.up);

		if(AutoDisable) {
			farmDataView.AutoDisabler.MoveItem(lastPosition, transform.position, this);
		}
		
		if(gameObject.activeInHierarchy) {
			transform.localScale = Vector3.one;
			if(Wobble) {
				if(wobbleCoroutine != null) {
					StopCoroutine(wobbleCoroutine);
				}
				wobbleCoroutine = FarmTileContentsView.Wobble(transform, true, gameObject);
				StartCoroutine(wobbleCoroutine);
			}

			if(DisableCollisionOnPlacement) {
				CheckPlayerCollision();
			}
		}
	}

	protected override void Start() {
		var animators = GetComponentsInChildren<Animator>();
		CharacterAnimator.InitHashes();
		foreach(var a in animators) {
			CharacterAnimator.InitCycleOffset(a);
		}
		base.Start();
	}

	IEnumerator playerCollisionCoroutine;

	/// <summary>
	/// Turns off all of the building's colliders, waits 0.7 seconds, then tests once per frame
	/// until the player no longer overlaps the building. After that it turns every collider back
	/// on.
	/// </summary>
	protected IEnumerator CheckPlayerCollision(LocalPlayerScript player, GameObject gameObject) {
		if(player != null) {
			Collider[] colliders = gameObject.GetComponentsInChildren<Collider>();
			if(colliders != null && colliders.Length > 0) {
				Collider pCollider = player.GetComponent<SphereCollider>();
				for(int i = 0 ; i < colliders.Length; i++) {
					colliders[i].enabled = false;
				}
				bool por;
				yield return new WaitForSeconds(0.7f);

				while(true) {
					por = false;

					// A player tile inside the building's area counts as overlapping without any
					// physics test.
					if(baseBuilding.InsideArea(player.CurrentTileId)) {
						por = true;
					} else {
						// Each building collider is enabled only for its own penetration test
						// against the player's sphere collider. The player's sphere collider is
						// disabled after the loop.
						pCollider.enabled = true;
						for(int i = 0 ; i < colliders.Length; i++) {
							colliders[i].enabled = true;
							Vector3 dir;
							float distance;

							var over = Physics.ComputePenetration(pCollider, player.transform.position, player.transform.rotation,
										colliders[i], colliders[i].transform.position, colliders[i].transform.rotation,
										out dir, out distance);
							colliders[i].enabled = false;

							if(over) {
								por = true;
								break;
							}
						}
						pCollider.enabled = false;
					}

					if(!por) {
						break;
					}

					yield return null;
				}
				for(int i = 0 ; i < colliders.Length; i++) {
					colliders[i].enabled = true;
				}
			}
		}
	}


	/// <summary>
	/// Returns null when the definition has no prefab or the prefab has no BaseBuildingView; in the
	/// second case the instantiated object is left in place.
	/// </summary>
	public static BaseBuildingView Create(FarmDataView data, Logic.Farm.Buildings.BaseBuilding building) {
		GameObject prefab = ShopManager.GetPrefab(building.Definition);
		if(prefab != null) {
			GameObject go = Instantiate(prefab, data.BuildingsRoot.transform);

			go.transform.position = building.WorldPosition;
			go.transform.localRotation = Quaternion.AngleAxis(-building.Rotation * 90, Vector3.up);
			BaseBuildingView view = go.GetComponent<BaseBuildingView>();
			if(view == null) {
				Debug.LogWarning("No 'BaseBuildingView' found in item " + building.Id);
				return null;
			}
			view.Init(data, building);

			return view;
		}
		return null;
	}
}
