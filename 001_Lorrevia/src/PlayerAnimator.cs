/*
 * Drives the player's body and vehicle animators from the player's state. Start subscribes to the
 * player's vehicle, work, gesture, state, teleport and house-transition events. Those handlers
 * reset dynamics, switch IK on or off, restart work animations and reparent the body. Update then
 * feeds smoothed speed and turn, the state and gesture sound volume into both animators each
 * frame. With no stage instance, Update instead cycles the current gesture's start, middle and end
 * states by elapsed time.
 */
using UnityEngine;
using RootMotion.FinalIK;
using Lorrevia.Attributes;
using Lorrevia.Utils;

public class PlayerAnimator : CharacterAnimator
{
	private PlayerScript player;
	protected override void Start()
	{
		base.Start();

		player = this.GetComponent<PlayerScript>();
		if (this.player != null)
		{
			this.player.OnVehicleStateChanged += this.OnVehicleStateChanged;
			// Run the handler once by hand so the body parenting and IK match the vehicle state
			// the player already has.
			this.OnVehicleStateChanged(this.player);

			this.player.OnStartWork += this.OnStartWork;

			this.player.OnCurrentGestureChange += this.SetCurrentGesture;
			this.player.OnStateChanged += this.PlayerStateChanged;

			this.player.OnTeleport += Player_OnTeleport;
			this.player.OnEndHouseTransition += Player_OnEndHouseTransition;

			// A player who is already mid-gesture raises no gesture-change event, so its gesture
			// is applied here directly.
			switch (this.player.State)
			{
				case PlayerScript.PlayerState.GestureStart:
				case PlayerScript.PlayerState.Gesture:
				case PlayerScript.PlayerState.GestureEnd:
				case PlayerScript.PlayerState.WorkGestureStart:
				case PlayerScript.PlayerState.WorkGesture:
				case PlayerScript.PlayerState.WorkGestureEnd:
					this.SetCurrentGesture(player.CurrentGesture);
					break;
			}
		}
	}

	private void Player_OnEndHouseTransition(PlayerScript arg1, bool arg2)
	{
		this.clearDynamics();
	}

	private void Player_OnTeleport(Vector3 arg1, Vector3 arg2)
	{
		this.clearDynamics();
	}

	private void PlayerStateChanged(PlayerScript.PlayerState state)
	{
		checkIK();

		switch (state)
		{
			case PlayerScript.PlayerState.Idle:
				// Zeroing the velocity too stops SmoothDamp from carrying old momentum into the
				// next movement.
				this.speed = this.speedVel = 0;
				this.clearDynamics();
				break;

			case PlayerScript.PlayerState.SwitchingVehicle:
			case PlayerScript.PlayerState.GestureStart:
			case PlayerScript.PlayerState.Gesture:
			case PlayerScript.PlayerState.GestureEnd:
			case PlayerScript.PlayerState.HouseTransition:
			case PlayerScript.PlayerState.WorkGestureStart:
			case PlayerScript.PlayerState.WorkGesture:
			case PlayerScript.PlayerState.WorkGestureEnd:
				this.clearDynamics();
				break;
		}
	}

	public void SetCurrentGesture(ResourceEmoteDefinition res)
	{
		if (player == null)
			return;

		this.SetCurrentGesture(res, player.PlayerSelection.Avatar.Selection.Body.BodyType);
	}

	private void OnStartWork(PlayerScript player)
	{
		var animation = GetInteractionAnimation(player);

		if (props != null && !player.UsingVehicle) props.StartWorkAnim(animation);

		if (this.animator != null && this.animator.gameObject.activeInHierarchy) {
			animator.SetInteger(INTERACTION_HASH, (int)animation);

			// The parameters are zeroed and the animator is stepped by zero time before being set
			// again. Stepping through zero makes a repeated work animation restart instead of
			// staying in the state it is already in.
			var interaction = animator.GetInteger(INTERACTION_HASH);
			var state = animator.GetInteger(STATE_HASH);
			if (interaction == (int)animation || state == (int)player.State) {
				this.animator.SetInteger(INTERACTION_HASH, 0);
				this.animator.SetInteger(STATE_HASH, 0);
				this.animator.Update(0);
				this.animator.SetInteger(INTERACTION_HASH, (int)animation);
				this.animator.SetInteger(STATE_HASH, (int)player.State);
			}
		}

		// The vehicle animator gets the same zero-and-restore pass on its state parameter.
		if (player.UsingVehicle && vehicle != null) {
			var state = vehicle.Animator.GetInteger(STATE_HASH);
			if (state == (int)player.State) {
				this.vehicle.Animator.SetInteger(STATE_HASH, 0);
				this.vehicle.Animator.Update(0);
				this.vehicle.Animator.SetInteger(STATE_HASH, (int)player.State);
			}
		}
	}

	private void checkIK()
	{
		// IK and the grounder run at full weight only on foot with no slotted gesture, and are off
		// otherwise.
		var active = true;
		active &= !player.UsingVehicle;
		active &= !player.IsCurrentGestureSlotted;

		this.ikScript.solver.IKPositionWeight = (active ? 1f : 0f); ;
		this.grounderScript.weight = (active ? 1f : 0f); ;
	}

	private void OnVehicleStateChanged(PlayerScript player)
	{
		checkIK();

		if (player.UsingVehicle && this.vehicle != null && !this.vehicle.gameObject.activeSelf) this.vehicle.gameObject.SetActive(true);

		var controller = this.GetComponent<CharacterBody>();

		this.body = controller.BodyInstance;
		if (this.vehicle != null) {
			if (player.UsingVehicle) {
				// The body starts offset by minus the socket's local position, so Update slides it
				// from there to zero inside the socket instead of jumping.
				this.body.transform.parent = this.vehicle.DriverSocket.transform;
				this.body.transform.localPosition = -this.vehicle.DriverSocket.transform.localPosition;
			} else {
				this.body.transform.parent = this.transform;
				this.body.transform.localPosition = this.vehicle.DriverSocket.transform.localPosition;
			}
			// Vehicles that disallow a backpack hide it while driving and show it again on foot.
			if (!this.vehicle.AllowBackpack)
				controller.ShowBackpack(!player.UsingVehicle);
		}
		this.body.transform.localRotation = Quaternion.identity;
		this.body.transform.localScale = Vector3.one;
	}

	protected override void Update()
	{
		if (this.body != null) {
			// Each frame covers a deltaTime×6 share of the remaining distance, about 10% at 60
			// fps. Below a squared length of 0.005, about 7 cm, the body snaps to zero. The field
			// is then cleared so Update stops moving it.
			this.body.transform.localPosition = Vector3.Lerp(this.body.transform.localPosition, Vector3.zero, Time.deltaTime * 6f);
			if (this.body.transform.localPosition.sqrMagnitude < 0.005f) {
				this.body.transform.localPosition = Vector3.zero;
				this.body = null;
			}
		}

		if (this.animator != null && this.animator.gameObject.activeInHierarchy) {
			if (BaseStageScript.HasInstance) {
				if (this.player != null) {
					if (StageScript.Instance.IsPlaying) {
						// Speed and turn ease toward their targets with a 0.15 s smoothing time.
						// On foot the turn target is 0.
						speed = Mathf.SmoothDamp(speed, this.controller.Speed, ref speedVel, 0.15f);
						this.animator.SetFloat(SPEED_HASH, speed);
						var tTurn = player.UsingVehicle && this.vehicle != null ? this.vehicle.Turn : 0;
						turn = Mathf.SmoothDamp(turn, tTurn, ref turnVel, 0.15f);
						this.animator.SetFloat(TURN_HASH, turn);
					}
					this.animator.SetBool(VEHICLE_HASH, player.UsingVehicle);
					this.animator.SetInteger(STATE_HASH, (int)player.State);

					// Event sound volume fades in with progress during start states and fades out
					// during end states. For example, progress 0.25 in GestureEnd gives a volume
					// of 0.75.
					switch (player.State) {
						case PlayerScript.PlayerState.GestureStart:
						case PlayerScript.PlayerState.WorkGestureStart:
							this.animEvents.Volume = player.AnimationProgress;
							break;

						case PlayerScript.PlayerState.Gesture:
						case PlayerScript.PlayerState.WorkGesture:
							this.animEvents.Volume = 1;
							break;

						case PlayerScript.PlayerState.GestureEnd:
						case PlayerScript.PlayerState.WorkGestureEnd:
							this.animEvents.Volume = 1f - player.AnimationProgress;
							break;
					}
				}
			} else if (this.currentGesture != null) {
				var startAnimTime = this.currentGesture.StartAnim.TimeLength;
				// An end animation with no frames counts as 1 s. A start clip with an empty middle
				// makes the gesture hold state 5 indefinitely.
				var endAnimTime = this.currentGesture.EndAnim.FrameCount <= 0 ? 1 : this.currentGesture.EndAnim.TimeLength;
				var loops = this.currentGesture.MiddleAnim.FrameCount <= 0 && this.currentGesture.StartAnim.BodyClip != null;

				var time = Time.time - lastGestureChangeTime;

				// Suppose start is 1 s, middle 2 s and end 0.5 s. At 0.5 s the state is 4, or 0
				// without a start clip. At 1.5 s it is 5, and at 3.2 s it is 6.
				if (time < startAnimTime) {
					if (this.currentGesture.StartAnim.BodyClip != null) {
						this.animator.SetInteger(STATE_HASH, 4);
					} else {
						this.animator.SetInteger(STATE_HASH, 0);
					}
				} else if (loops || time < startAnimTime + this.currentGesture.MiddleAnim.TimeLength) {
					this.animator.SetInteger(STATE_HASH, 5);
				} else if (this.currentGesture.EndAnim.BodyClip != null) {
					this.animator.SetInteger(STATE_HASH, 6);
				} else {
					this.animator.SetInteger(STATE_HASH, 0);
				}

				// Once past start + middle + end, 3.5 s in that example, the clock resets and the
				// gesture cycle replays.
				if (!loops && time > startAnimTime + endAnimTime + this.currentGesture.MiddleAnim.TimeLength) {
					lastGestureChangeTime = Time.time;
				}
			}
		}

		if (this.vehicle != null) {
			if (this.player != null) {
				if (this.player.State == PlayerScript.PlayerState.SwitchingVehicle) {
					this.vehicle.Volume = this.player.UsingVehicle ? 1 : 0;
				}

				// Outside a vehicle switch, a vehicle the player is not using is deactivated.
				if (!this.player.UsingVehicle && this.vehicle.gameObject.activeSelf && this.player.State != PlayerScript.PlayerState.SwitchingVehicle) this.vehicle.gameObject.SetActive(false);
				if (this.vehicle.gameObject.activeSelf && this.vehicle.Animator != null) {
					this.vehicle.Animator.SetBool(VEHICLE_HASH, this.player.UsingVehicle);
					this.vehicle.Animator.SetInteger(STATE_HASH, (int)this.player.State);
					this.vehicle.Animator.SetFloat(TURN_HASH, turn);
					this.vehicle.Animator.SetFloat(SPEED_HASH, speed);
				}
			} else {
				// With no player, the vehicle animator is simply held in its in-vehicle pose.
				this.vehicle.Animator.SetBool(VEHICLE_HASH, true);
			}
		}

	}
}
