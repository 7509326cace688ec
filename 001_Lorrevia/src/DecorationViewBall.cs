/*
 * For Ball decorations, each data change resets the child SoccerBall and spawns reset effects. The
 * same happens when the decoration is moved. Effects appear at the ball's current position and at
 * its start position.
 */
using Logic.Farm.Buildings;
using UnityEngine;

class DecorationViewBall : DecorationView {

	[Header("Ball Properties")]
	public GameObject ResetFxPrefab;
	SoccerBall soccerBall;
	float lastResetTime;

	protected override void Awake() {
		soccerBall = GetComponentInChildren<SoccerBall>();
		// Starting the timer in Awake suppresses effects during the first half second after
		// creation.
		lastResetTime = Time.time;
		base.Awake();
	}

	public override void Init(FarmDataView farmDataView, BaseBuilding building) {
		base.Init(farmDataView, building);

		var dec = building as Decoration;
		if(dec != null) {
			switch(dec.Definition.Interaction) {
				case DecorationDefinition.DecorationInteractionTypes.Ball:
					dec.OnDataChange += OnDataChange;
				break;
			}
		} else {
			// Decorations of other interaction types stay unsubscribed, so OnDataChange never
			// fires for them.
			return;
		}
	}

	protected override void OnDestroy() {
		if(Decoration != null) Decoration.OnDataChange -= OnDataChange;
		base.OnDestroy();
	}

	void OnDataChange(Decoration.DecorationData decorationData) {
		switch(Decoration.Definition.Interaction) {
			case DecorationDefinition.DecorationInteractionTypes.Ball:
				spawnFX();
				soccerBall.Reset();
			break;
		}
	}

	void spawnFX() {
		if(ResetFxPrefab == null) {
			return;
		}
		// Throttles effects to one pair per half second; the ball is still reset each time.
		if((Time.time - lastResetTime) < 0.5f) {
			return;
		}
		lastResetTime = Time.time;
		Instantiate(ResetFxPrefab, soccerBall.transform.position, Quaternion.identity);
		// InitialPosition is added to the view's own position to get the start point.
		Instantiate(ResetFxPrefab, transform.position + soccerBall.InitialPosition, Quaternion.identity);
	}

	protected override void Building_OnMoved(BaseBuilding building) {
		base.Building_OnMoved(building);
		if(soccerBall != null) {
			spawnFX();
			soccerBall.Reset();
		}
	}
}
