/*
 * Builds a path graph over the tiles of a farm animal field and answers path queries for animals
 * on it. UpdatePath, called from Start and by other code, stops any pending request and schedules
 * CalculatePaths through a delayed coroutine, so a burst of calls leads to one rebuild with the
 * latest tiles. Until that rebuild finishes, path queries fall back to simple answers. The
 * CellPaths object is destroyed whenever it is replaced, when the stage finishes and when the view
 * is destroyed. Create makes a GameObject under the chunk's buildings root and calls Init on it.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class AnimalFieldView : MonoBehaviour {
	Logic.Farm.AnimalField field;

	public Logic.Farm.AnimalField Field {
		get {
			return this.field;
		}
	}

	CellPaths paths;
	public bool CellPathsValid {
		get {
			return paths != null && paths.Calculated;
		}
	}

	public virtual void Init(Logic.Farm.AnimalField field) {
		this.field = field;
		if(StageScript.Instance != null) {
			StageScript.Instance.OnStageFinished += OnStageFinished;
		}
	}

	/// <summary>
	/// Returns the current tile until paths exist and are calculated, so an animal stays where it
	/// is rather than picking a target.
	/// </summary>
	public FarmTileId GetRandomPathTarget(FarmTileId currentTile) {
		if(paths == null || !paths.Calculated) {
			return currentTile;
		}
		return paths.GetPathTarget(currentTile);
	}

	/// <summary>
	/// Falls back to the target only when paths is null; unlike GetRandomPathTarget it does not
	/// check Calculated.
	/// </summary>
	public FarmTileId GetNextTileInPath(FarmTileId current, FarmTileId target) {
		if(paths == null) {
			return target;
		}
		return paths.GetNextTile(current, target);
	}

	/// <summary>
	/// Set by UpdatePath and cleared when CalculatePaths runs.
	/// </summary>
	bool pendingUpdate;

	void Start() {
		UpdatePath();
	}

	IEnumerator delayedUpdate;
	public void UpdatePath() {
		// Stops the earlier delayed request, so only the newest one reaches CalculatePaths.
		if(delayedUpdate != null) {
			StopCoroutine(delayedUpdate);
		}
		pendingUpdate = true;

		delayedUpdate = Lorrevia.Utils.Coroutines.DelayTask(2f, CalculatePaths, false);
		StartCoroutine(delayedUpdate);
	}

	void CalculatePaths() {
		var cells = new List<FarmTileId>(field.Tiles.Count);
		for(int i = 0 ; i < field.Tiles.Count ; i++) {
			cells.Add(field.Tiles[i].Tile.TileId);
		}

		// The old graph is destroyed before it is replaced, not just dropped.
		if(paths != null) {
			paths.Destroy();
		}
		paths = new CellPaths(cells, false);
		pendingUpdate = false;
		delayedUpdate = null;
	}

	void OnDestroy() {
		if(StageScript.Instance != null) {
			StageScript.Instance.OnStageFinished -= OnStageFinished;
		}

		if(paths != null) {
			paths.Destroy();
		}
	}

	/// <summary>
	/// Nulling paths makes CellPathsValid false and sends GetRandomPathTarget back to returning the
	/// current tile.
	/// </summary>
	void OnStageFinished() {
		if(paths != null) {
			paths.Destroy();
			paths = null;
		}
	}

	public static AnimalFieldView Create(FarmDataView chunk, Logic.Farm.AnimalField field) {
		GameObject animalField = new GameObject("AnimalField");
		animalField.transform.parent = chunk.BuildingsRoot.transform;

		AnimalFieldView f = animalField.AddComponent<AnimalFieldView>();
		f.Init(field);
		return f;
	}
}
