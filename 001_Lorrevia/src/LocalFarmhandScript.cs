/*
 * Drives a locally controlled farmhand as a per-frame state machine. When idle, it picks the
 * nearest workable tile around its building's top-left tile, or walks back to that base tile. It
 * then walks there, jumping fences on the way, or teleports there, works the tile and goes idle
 * again. Update chooses the state and a target horizontal velocity, and FixedUpdate eases the
 * rigidbody toward that velocity. StartGoingToTile stores targetTile and targetPosition, which the
 * later states read. Walk, teleport, jump and idle transitions are also sent through the network
 * logic when the stage is online and playing.
 */
using System;
using Logic.Farm;
using Lorrevia.Utils;
using UnityEngine;

internal class LocalFarmhandScript : FarmhandScript {
	private Vector3 headOffset;
	private Vector3 targetPosition;

	/// <summary>
	/// Used twice: as the vertical gap above which StartGoingToTile teleports instead of walking,
	/// and as the length of the fence raycast.
	/// </summary>
	private const float MaxHeightDiff = 0.6f;
	private const float TeleportDistance = 15f;
	
	/// <summary>
	/// Seconds spent in Idle before the next target is chosen.
	/// </summary>
	private const float IdleTime = 0.5f;

	private const float StopDistance = 1.0f;
	/// <summary>
	/// Radius of the random offset added to the base tile's position, so arrivals at base are
	/// spread around it.
	/// </summary>
	private const float StopDistanceBase = 0.5f;
	
	private const float MaxTravelTime = 10f;
	
	/// <summary>
	/// Highest per-second rotation lerp factor, reached at a horizontal speed of 1 or more.
	/// </summary>
	private const float TurnSpeed = 4f;

	/// <summary>
	/// Horizontal (XZ) velocity that Update wants and FixedUpdate steers toward.
	/// </summary>
	private Vector2 targetVelocity;

	private FarmTileId targetTile;

	/// <summary>
	/// Delay in TeleportingToTile before the jump happens; set to distance / 3.
	/// </summary>
	private float teleportTime;
	/// <summary>
	/// Walking estimate from StartGoingToTile; GoingToTile gives up and teleports after
	/// expectedTravelTime * 1.5 + 1 seconds.
	/// </summary>
	private float expectedTravelTime;
	
	/// <summary>
	/// SmoothDamp's running velocity, zeroed on a fence jump so damping restarts from the forced
	/// velocity.
	/// </summary>
	private Vector2 velDamp;
	
	public LocalFarmhandScript() {
		headOffset = Vector3.up * 0.2f;
		teleportTime = 1f;
		expectedTravelTime = 1f;
	}

	public override bool IsRemote => false;

	/// <summary>
	/// A jump turns off the collider and gravity, so both are restored before snapping to the base
	/// tile.
	/// </summary>
	public override void ReturnToBase() {
		if (state == FarmhandState.Jump) {
			collider.enabled = true;
			rb.useGravity = true;
		}
		TeleportAndStartWorking(building.TopLeftTile);
	}

	/// <summary>
	/// Places the farmhand at the tile's height with a random yaw, raises the teleport event with
	/// both positions, and starts working. It then clears the rigidbody and target velocities so no
	/// leftover motion carries over.
	/// </summary>
	private void TeleportAndStartWorking(FarmTileId targetTile) {
		var tilePosition =
			GameGlobals.GetTilePosition(targetTile, building.FarmData.GetTileHeight(targetTile));

		var posBefore = transform.position;
		
		transform.position = tilePosition;
		transform.rotation = Quaternion.AngleAxis(UnityEngine.Random.value * 360f, Vector3.up);

		InvokeTeleport(posBefore, tilePosition);

		if (StageScript.Instance.IsOnline && StageScript.Instance.IsPlaying) {
			StageScript.Instance.NetworkLogic.SendFarmhandTeleport(this, targetTile);
		}

		StartWorking(targetTile);

		if (rb != null) {
			rb.velocity = Vector3.zero;
		}

		targetVelocity = Vector2.zero;
	}

	/// <summary>
	/// Scans a 13x13 square centred on the building's top-left tile and keeps the workable tile
	/// with the smallest Manhattan distance from the farmhand's current tile. Because the test is a
	/// strict &lt;, a tie keeps the tile found first (x ascending, y descending). It returns false
	/// when nothing was workable, since selectedDistance then stays int.MaxValue.
	/// </summary>
	private bool GetNextWorkTile(out FarmTileId selectedTile) {
		selectedTile = FarmTileId.Zero;

		int minDistance = int.MaxValue;
		int selectedDistance = minDistance;

		FarmTileId farmhandTile = FarmData.GetPosToTile(transform.position);

		WorkType workType;
		
		var building = this.building;
		var farmData = building.FarmData;
		
		for (int x = -6; x <= 6; x++) {
			for (int y = 6; y >= -6; y--) {
				var tile = building.TopLeftTile + new Int2(x, y);
				
				int distance = FarmTileId.ManhattanDistance(farmhandTile, tile);
				// Skipping tiles that are no closer avoids calling CanWorkTile for them.
				if (distance >= selectedDistance) {
					continue;
				}

				if (CanWorkTile(tile, farmData, out workType)) {
					selectedTile = tile;
					selectedDistance = distance;
				}
			}
		}

		return selectedDistance < minDistance;
	}

	public void Update() {
		// Turns toward the horizontal velocity once speed exceeds 0.05, and faster at higher
		// speed. At speed 0.5 the lerp factor is 2 * deltaTime; at 1 or more it is 4 * deltaTime.
		var vel = GameMath._XZ(rb.velocity);
		var vMag = vel.magnitude;
		if (vMag > 0.05f) {
			float turnAmount = Mathf.Clamp01(vMag);
			
			var wantedRotation = Quaternion.LookRotation(GameMath._X0Y(vel));
			var quaternion = Quaternion.Lerp(transform.rotation,
				wantedRotation,
				Mathf.Lerp(0f, TurnSpeed, turnAmount) * Time.deltaTime);
			rb.MoveRotation(quaternion);
		}

		switch (state) {
			case FarmhandState.Idle:
				targetVelocity = Vector2.zero;
				// With no paid work, it returns to base. If it is already on the base tile,
				// resetting the timer waits another IdleTime before checking again.
				if (Time.time - lastStateChangeTime > IdleTime) {
					FarmTileId nextTile;
					if (building.IsFarmhandPaid && GetNextWorkTile(out nextTile)) {
						StartGoingToTile(nextTile);
					}
					else {
						var currentTile = FarmData.GetPosToTile(transform.position);
						if (currentTile != building.TopLeftTile) {
							StartGoingToTile(building.TopLeftTile);
						}
						else {
							lastStateChangeTime = Time.time;
						}
					}
				}
				break;
			case FarmhandState.GoingToTile:
				// Example: a walk of 6 units gives expectedTravelTime 6/3*1.5+1 = 4, so the
				// farmhand teleports after 4*1.5+1 = 7 seconds.
				if (Time.time - lastStateChangeTime > expectedTravelTime * 1.5f + 1f) {
					TeleportAndStartWorking(targetTile);
				}
				else {
					var pos = targetPosition;
					float distanceFull = (pos - transform.position).magnitude;
					// Speed ramps with distance. At 2 units or less the factor is 0 and speed is
					// 1.6; at 6 or more it is 3. At 3 units: (3-2)/4 = 0.25, sqrt gives 0.5, and
					// speed is 1.6 + 1.4*0.5 = 2.3.
					float distance = Mathf.Clamp01((distanceFull - 2f) / 4f);
					
					var targetPos = GameMath._XZ(pos);
					targetVelocity = (targetPos - GameMath._XZ(transform.position))
						             .normalized * Mathf.Lerp(4f * 0.4f, 3f, Mathf.Sqrt(distance));

					// The smaller 0.5 at base matches the random offset radius used when heading
					// there.
					float stopDistance = targetTile == building.TopLeftTile ? 0.5f : 1.0f;
					if (distanceFull < stopDistance) {
						StartWorking(targetTile);
					}
					else {
						if (vMag > 0.05f) {
							var start = transform.position + headOffset;
							var castDirection = GameMath._X0Z((pos - transform.position)).normalized;
							// Casts from head height along the flat direction to the target,
							// hitting only the fence layer.
							if (Physics.Raycast(start, castDirection, out var hit, MaxHeightDiff, (1 << GameGlobals.LayerFence))) {
								velDamp = Vector2.zero;
								// Pushes at 2 units/s along the fence's forward axis, on the side
								// the farmhand travels toward. targetVelocity is matched so
								// FixedUpdate keeps the push. The collider and gravity are turned
								// off so the farmhand passes through until the Jump state ends.
								rb.velocity = hit.collider.transform.forward * Math.Sign(Vector3.Dot(castDirection, hit.collider.transform.forward)) * 2f;
								targetVelocity = GameMath._XZ(rb.velocity);
								State = FarmhandState.Jump;
								collider.enabled = false;
								rb.useGravity = false;
								if (StageScript.Instance.IsOnline && StageScript.Instance.IsPlaying) {
									StageScript.Instance.NetworkLogic.SendFarmhandJumpFence(this);
								}
							}
						}
					}
					break;
				}
				break;
			case FarmhandState.Jump:
				float time = Time.time - lastStateChangeTime;
				// After the fixed jump time, collision and gravity come back and a new walk toward
				// the same target starts, recomputing timeout and state.
				if (time > 0.44799998f) {
					collider.enabled = true;
					rb.useGravity = true;
					StartGoingToTile(targetTile);
				}
				break;
			case FarmhandState.TeleportingToTile:
				targetVelocity = Vector2.zero;
				if (Time.time - lastStateChangeTime > teleportTime) {
					TeleportAndStartWorking(targetTile);
				}
				break;
			case FarmhandState.Working:
				targetVelocity = Vector2.zero;
				// The work is applied once, after workDuration; the state stays Working until
				// workAnimationDuration has passed.
				if (!performedWork && Time.time - lastStateChangeTime > workDuration) {
					PerformWork(targetTile);
					performedWork = true;
				}
				if (Time.time - lastStateChangeTime > workAnimationDuration) {
					State = FarmhandState.Idle;
					if (StageScript.Instance.IsOnline && StageScript.Instance.IsPlaying) {
						StageScript.Instance.NetworkLogic.SendFarmhandIdle(this);
					}
				}
				break;
		}
	}

	/// <summary>
	/// Damps only X and Z, with smooth time 0.2 and max speed 6. The stored Y velocity is kept, so
	/// gravity and falling are not affected.
	/// </summary>
	public void FixedUpdate() {
		var storedY = rb.velocity.y;
		var vel = Vector2.SmoothDamp(GameMath._XZ(rb.velocity), targetVelocity, ref velDamp, 0.2f, 6f,
			Time.fixedDeltaTime);
		rb.velocity = new Vector3(vel.x, storedY, vel.y);
	}

	/// <summary>
	/// Tiles more than MaxHeightDiff higher or lower than the farmhand are reached by a delayed
	/// teleport; an 9-unit gap waits 3 seconds. Other tiles are walked to with a travel estimate of
	/// distance/3 * 1.5 + 1.
	/// </summary>
	private void StartGoingToTile(FarmTileId targetTile) {
		var tilePosition = GameGlobals.GetTilePosition(targetTile, building.FarmData.GetTileHeight(targetTile));

		if (targetTile == building.TopLeftTile) {
			tilePosition += GameMath._X0Y(
				GameMath.VectorFromAngle(GameMath.RandomAngle(), StopDistanceBase));
		}

		var currentPosition = transform.position;
		
		bool teleport = false;
		
		var diff = tilePosition - currentPosition;
		var diffMag = diff.magnitude;
		if (Math.Abs(diff.y) > MaxHeightDiff) {
			teleport = true;
		}

		if (teleport) {
			State = FarmhandState.TeleportingToTile;
			teleportTime = diffMag / 3f;
			if (StageScript.Instance.IsOnline && StageScript.Instance.IsPlaying) {
				StageScript.Instance.NetworkLogic.SendFarmhandStartTeleport(this);
			}
		}
		else {
			expectedTravelTime = (diffMag / 3f) * 1.5f + 1f;
			State = FarmhandState.GoingToTile;
			
			if (StageScript.Instance.IsOnline && StageScript.Instance.IsPlaying) {
				StageScript.Instance.NetworkLogic.SendFarmhandGoToTile(this, targetTile);
			}
		}

		this.targetTile = targetTile;
		targetPosition = tilePosition;
	}
	
}
