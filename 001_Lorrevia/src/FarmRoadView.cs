/*
 * Shows the road piece for a tile. It checks which of the four sides connect to the same road
 * type, possibly across slope tiles, then instantiates the matching child of the road resource
 * group turned by quarter turns. Init resolves the resources, collects the neighbour tiles and
 * subscribes to their contents and state events and to the road tile's own state event, so any
 * change reruns the rebuild. Extra slope pieces are placed only for top and left connections, and
 * only when the piece index changes. OnDestroy removes the subscriptions.
 */
using UnityEngine;
using Logic.Farm;
using Logic.Farm.Contents;
using Lorrevia.Utils;

class FarmRoadView : FarmTileContentsView
{
	FarmRoad road;
	RoadResourceDefinition roadResources;
	GameObject roadInstance;
	
	/// <summary>
	/// Describes the slope run toward one side. Length counts the slope tiles crossed before the
	/// next non-slope tile. Elevation is true when that tile is higher than the road's floor.
	/// </summary>
	public struct SlopeData
	{
		public int Length;
		public bool Elevation;
	}
	private System.Collections.Generic.List<FarmTile> neighbourTiles;
	/// <summary>
	/// -1 makes the first updateRoad always instantiate a piece.
	/// </summary>
	int lastIndex = -1;
	int lastRotation = -1;
	private System.Collections.Generic.List<GameObject> slopeRoadInstances = new System.Collections.Generic.List<GameObject>(1);
	private const int SlopeTileIndex = 6;

	protected override void Awake()
	{
		base.Awake();
	}

	public override void Init(FarmTileView tileView, FarmTileContents content)
	{
		road = content as FarmRoad;

		base.Init(tileView, content);

		roadResources = ShopManager.GetResources<RoadResourceDefinition>(road.Definition);

		getNeighbourTiles();
		updateRoad();
	}

	/// <summary>
	/// Instead of wobbling, the road just shows or hides.
	/// </summary>
	protected override void DoWobbles(bool value)
	{
		//Wobble should not happen on road tiles
		if (value)
		{
			gameObject.SetActive(true);
		}
		else
		{
			gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// These overloads match the tile event signatures; both ignore their arguments and rebuild.
	/// </summary>
	void updateRoad(FarmTile ft) // For events
	{
		updateRoad();
	}

	void updateRoad(FarmTile ft, FarmTileContents ftc)
	{
		updateRoad();
	}

	void getNeighbourTiles()
	{
		FarmTileId r = road.Tile.TileId;

		neighbourTiles = new System.Collections.Generic.List<FarmTile>();

		checkNeighbour(r, Int2.Up, neighbourTiles);
		checkNeighbour(r, Int2.Down, neighbourTiles);
		checkNeighbour(r, Int2.Left, neighbourTiles);
		checkNeighbour(r, Int2.Right, neighbourTiles);

		foreach (FarmTile neighbourTile in neighbourTiles)
		{
			neighbourTile.OnChangeContents += updateRoad;
			neighbourTile.OnChangeState += updateRoad;
		}

		road.Tile.OnChangeState += updateRoad;
	}

	void checkNeighbour(FarmTileId coord, Int2 offset, System.Collections.Generic.List<FarmTile> neighbourTiles)
	{
		FarmData fd = road.Tile.FarmData;
		FarmTile ft = fd.GetTile(coord + offset);

		// With no tile here, the code steps outward over slope definitions and stops at the first
		// missing or non-slope one. For example, slopes at 1 and 2 steps and a valid tile at 3
		// leave heightTiles at 3, so the tile 3 steps away becomes the neighbour.
		if (ft == null) //check if there is a slope there
		{
			int heightTiles = 1; //how far we are having a different height

			TileDefinition td;
			do
			{
				td = fd.GetTileDefinition(coord + (offset * heightTiles));
				if (td == null) break;
				if (!td.IsSlope) break;

				heightTiles++;
			} while (td != null);

			if (td != null && td.IsValid) //is it base terrain tile?
			{
				ft = fd.GetTile(coord + (offset * heightTiles)); //get that tile instead then

				if (ft != null)
				{
					neighbourTiles.Add(ft);
				}
			}
		}
		else
		{
			neighbourTiles.Add(ft);
		}
	}

	protected override void OnDestroy()
	{
		base.OnDestroy();

		if (neighbourTiles != null)
		{
			if (tileView != null && tileView.Tile != null)
			{
				tileView.Tile.OnChangeState -= updateRoad;
			}

			foreach (FarmTile neighbourTile in neighbourTiles)
			{
				if (neighbourTile != null)
				{
					neighbourTile.OnChangeContents -= updateRoad;
					neighbourTile.OnChangeState -= updateRoad;
				}
			}

			neighbourTiles.Clear();
		}
	}
	
	/// <summary>
	/// The index groups the connection patterns: 0 for none, 1 for one side, 2 for two opposite
	/// sides, 3 for two adjacent sides, 4 for three sides and 5 for all four. Rotation is in
	/// quarter turns; for example, right plus bottom gives index 3 with rotation 1, which is 90
	/// degrees about Y.
	/// </summary>
	public static int GetTileIndex(bool top, bool right, bool bottom, bool left, out int rotation)
	{
		OrthogonalTileGrouping tileGroup = OrthogonalTileGrouping.None;
		if (top) tileGroup |= OrthogonalTileGrouping.T;
		if (right) tileGroup |= OrthogonalTileGrouping.R;
		if (bottom) tileGroup |= OrthogonalTileGrouping.B;
		if (left) tileGroup |= OrthogonalTileGrouping.L;

		switch (tileGroup)
		{
			default:
			case OrthogonalTileGrouping.None: rotation = 0; return 0;

			case OrthogonalTileGrouping.B: rotation = 2; return 1;
			case OrthogonalTileGrouping.T: rotation = 0; return 1;
			case OrthogonalTileGrouping.L: rotation = 3; return 1;
			case OrthogonalTileGrouping.R: rotation = 1; return 1;

			case OrthogonalTileGrouping.RL: rotation = 1; return 2;
			case OrthogonalTileGrouping.TB: rotation = 0; return 2;

			case OrthogonalTileGrouping.TL: rotation = 3; return 3;
			case OrthogonalTileGrouping.TR: rotation = 0; return 3;
			case OrthogonalTileGrouping.RB: rotation = 1; return 3;
			case OrthogonalTileGrouping.LB: rotation = 2; return 3;

			case OrthogonalTileGrouping.TRL: rotation = 3; return 4;
			case OrthogonalTileGrouping.TRB: rotation = 0; return 4;
			case OrthogonalTileGrouping.RLB: rotation = 1; return 4;
			case OrthogonalTileGrouping.TLB: rotation = 2; return 4;

			case OrthogonalTileGrouping.All: rotation = 0; return 5;
		}
	}

	void updateRoad()
	{
		SlopeData topSlope, bottomSlope, leftSlope, rightSlope;
		bool top = IsSameRoad(road, Border.Top, out topSlope);
		bool bottom = IsSameRoad(road, Border.Bottom, out bottomSlope);
		bool left = IsSameRoad(road, Border.Left, out leftSlope);
		bool right = IsSameRoad(road, Border.Right, out rightSlope);
		
		int rotation;
		int index = GetTileIndex(top, right, bottom, left, out rotation);

		// A new shape replaces the piece and every slope piece. A rotation-only change just turns
		// the existing piece.
		if (index != lastIndex)
		{
			GameObject.Destroy(roadInstance);
			roadInstance = Instantiate(roadResources.Group.transform.GetChild(index).gameObject, transform.position, Quaternion.Euler(0, rotation * 90, 0), transform);

			lastIndex = index;
			lastRotation = rotation;

			if (slopeRoadInstances.Count > 0)
			{
				foreach (GameObject slopeRoad in slopeRoadInstances)
				{
					GameObject.Destroy(slopeRoad);
				}

				slopeRoadInstances.Clear();
			}

			if (top)
			{
				CheckSlopeRoad(ref topSlope, Int2.Up, 180);
			}
			if (left)
			{
				CheckSlopeRoad(ref leftSlope, Int2.Left, 90f);
			}
		}
		else if (rotation != lastRotation)
		{
			lastRotation = rotation;
			roadInstance.transform.rotation = Quaternion.Euler(0, rotation * 90, 0);
		}
	}

	void CheckSlopeRoad(ref SlopeData slope, Int2 offset, float rotation)
	{
		for (int i = 0; i < slope.Length; i++)
		{
			Transform g1 = roadResources.Group.transform.GetChild(SlopeTileIndex);

			// Each step sits offset*(i+1) tiles out on the XZ plane, scaled by 2. Rising pieces
			// sit at heights 0, 0.5 and so on; falling ones sit at -0.5, -1.0 and so on. A
			// two-tile rise gives heights 0 and 0.5.
			Vector3 pos = (offset * (i + 1)).ToVector2().X0Y() * 2;
			if (slope.Elevation)
			{
				pos += new Vector3(0, i * .5f, 0);
			}
			else
			{
				pos += new Vector3(0, -(i + 1) * .5f, 0);
			}

			var go = Instantiate(g1.gameObject, transform.position + pos,
				Quaternion.Euler(0, rotation + (slope.Elevation ? 180 : 0), 0), transform);

			slopeRoadInstances.Add(go);
		}
	}

	public static bool IsSameRoad(FarmRoad road, Border border, out SlopeData slope)
	{
		FarmData farmData = road.Tile.FarmData;

		slope = new SlopeData();
		slope.Length = 0;

		FarmFence fence = farmData.GetFence(road.Tile.TileId, border);

		// A jumpable fence on this border breaks the connection.
		if (fence != null && fence.Definition.AllowJump)
		{
			return false;
		}

		//check sloped road
		Int2 dir = BorderHelper.GetBorderOffset(border);
		FarmTile ft = farmData.GetTile(road.Tile.TileId + dir);

		// A real neighbour tile connects only if it holds a road of the same definition.
		// slope.Length stays 0 here, so no slope pieces are made.
		if (ft != null)
		{
			return ft.Contents is FarmRoad && ((FarmRoad)ft.Contents).Definition == road.Definition;
		}

		//we don't have that tile - maybe it's a slope?
		int i = 0;
		TileDefinition tileDef; FarmTileId newCoords;
		do
		{
			newCoords = road.Tile.TileId + (dir * (i + 1));
			tileDef = farmData.GetTileDefinition(newCoords);

			if (tileDef == null) break;
			if (!tileDef.IsSlope) break;

			i++;
		} while (tileDef != null);

		slope.Length = i;

		//slope found
		if (tileDef != null && tileDef.IsValid)
		{
			if (tileDef.Height == road.Tile.FloorHeight) //not a slope at all, it's just a same-height terrain, so exit
			{
				return false;
			}

			slope.Elevation = tileDef.Height > road.Tile.FloorHeight; //if it's taller or shorter

			// The far tile's facing border is also checked for a jumpable fence.
			fence = farmData.GetFence(newCoords, BorderHelper.GetOpposite(border));

			if (fence != null && fence.Definition.AllowJump)
			{
				return false;
			}

			ft = farmData.GetTile(newCoords); //check if there's a road there
			return ft != null && ft.Contents is FarmRoad && ((FarmRoad)ft.Contents).Definition == road.Definition;
		}

		return false;
	}
}
