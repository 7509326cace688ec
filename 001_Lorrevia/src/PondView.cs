/*
 * Keeps a Pond and a CellPaths graph over its tiles, which movement code queries for targets and
 * next steps. UpdatePath, also called from Start, cancels a pending run, destroys any old graph
 * and schedules CalculatePaths through Coroutines.DelayTask. Until a graph exists the queries fall
 * back: GetRandomPathTarget returns the current tile and GetNextTileInPath returns the target.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Logic.Farm;
using Lorrevia.Utils;
using UnityEngine;

public class PondView : MonoBehaviour
{
	private Pond pond;
	public Pond Pond => pond;
	private CellPaths paths;
	private bool pendingUpdate;
	private IEnumerator delayedUpdate;

	/// <summary>
	/// Returns false while no graph exists, while it is destroyed or not yet calculated, or when
	/// the tile is not part of it.
	/// </summary>
	public bool CellPathsValid(FarmTileId currentTile)
	{
		if (paths == null || paths.Destroyed || !paths.Calculated)
		{
			return false;
		}
		if (!paths.HasTile(currentTile))
		{
			return false;
		}
		return true;
	}

	public FarmTileId GetRandomPathTarget(FarmTileId currentTile)
	{
		if (paths == null || !paths.Calculated) {
			return currentTile;
		}
		return paths.GetPathTarget(currentTile);
	}

	public virtual void Init(Pond pond)
	{
		this.pond = pond;
		if (StageScript.Instance != null) {
			StageScript.Instance.OnStageFinished += OnStageFinished;
		}
	}

	public FarmTileId GetNextTileInPath(FarmTileId current, FarmTileId target) {
		if (paths == null) {
			return target;
		}
		return paths.GetNextTile(current, target);
	}

	void Start()
	{
		UpdatePath();
	}

	public void UpdatePath()
	{
		if (delayedUpdate != null) {
			StopCoroutine(delayedUpdate);
		}
		pendingUpdate = true;

		if (this.paths != null) {
			this.paths.Destroy();
		}

		delayedUpdate = Coroutines.DelayTask(2, CalculatePaths, false);
		StartCoroutine(delayedUpdate);
	}

	/// <summary>
	/// This reads pond.Tiles, so Init must set pond before it runs; Create calls Init right after
	/// AddComponent, before Start.
	/// </summary>
	private void CalculatePaths() {
		List<FarmTileId> tiles = new List<FarmTileId>(pond.Tiles.Count);
		for (int i = 0; i < pond.Tiles.Count; i++) {
			var tile = pond.Tiles[i];
			tiles.Add(tile.Tile.TileId);
		}
		if (this.paths != null) {
			this.paths.Destroy();
		}
		this.paths = new CellPaths(tiles, false);
		pendingUpdate = false;
		delayedUpdate = null;
	}

	void OnDestroy()
	{
		if (StageScript.Instance != null) {
			StageScript.Instance.OnStageFinished -= OnStageFinished;
		}
		if (this.paths != null) {
			paths.Destroy();
		}
	}

	void OnStageFinished()
	{
		if (this.paths != null) {
			paths.Destroy();
		}
	}

	public static PondView Create(FarmDataView chunk, Pond field)
	{
		GameObject gO = new GameObject("Pond");
		gO.transform.parent = chunk.BuildingsRoot.transform;
		PondView pondView = gO.AddComponent<PondView>();
		pondView.Init(field);
		return pondView;
	}
}
