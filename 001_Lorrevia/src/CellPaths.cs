using System.Collections.Generic;
using Lorrevia.Game.Tasks;
using Lorrevia.Utils;
using Newtonsoft.Json;
using System;
using UnityEngine;
using System.Linq;
using Lorrevia.Data;

/// <summary>
/// Plans routes between a fixed set of cells; each cell's position in cellList is its index in
/// every matrix, so the list must not be reordered after construction.
/// </summary>
class CellPaths : IEqualityComparer<FarmTileId>
{
	// dictionary for fast cell lookup
	Dictionary<FarmTileId, short> cellDict;

	// cell indices will not change
	List<FarmTileId> cellList;
	
	/// <summary>
	/// Indices are shorts, so more than 32767 cells would overflow the casts.
	/// </summary>
	short itemCount;

	// distance between cell y - how many can the "camera" see?
	public const int MaxManhattanDistance = 4;
	
	public const int HalfMaxManhattanDistance = MaxManhattanDistance / 2;

	/// <summary>
	/// Holds step counts only during recalculatePaths; itemCount stands in for "unreachable", which
	/// stays positive when two such values are summed for small grids.
	/// </summary>
	short[,] adjacencyMatrix;
	
	// store next node in chain to reach (i, j)
	short[,] routeMatrix;

	// N x N matrix of cells we can directly reach
	bool[,] directPathMatrix;

	// are paths already calculated or is it still WIP?
	bool pathsCalculated;
	
	// if true, all ongoing operations should cancel
	bool destroyed;
	
	/// <summary>
	/// With copyList false the caller's list is shared and must not change; duplicate cells make
	/// Dictionary.Add throw.
	/// </summary>
	public CellPaths(List<FarmTileId> cells, bool copyList = true)
	{
		cellDict = new Dictionary<FarmTileId, short>(cells.Count, this);
		if (copyList)
		{
			cellList = new List<FarmTileId>(cells);
		}
		else
		{
			cellList = cells;
		}
		
		for (short i = 0, l = (short) cells.Count; i < l; i++)
		{
			cellDict.Add(cells[i], i);
		}

		itemCount = (short) cellDict.Count;
		
		// fill out initial matrix
		routeMatrix = new short[itemCount, itemCount];
		directPathMatrix = new bool[itemCount, itemCount];

		// Paths are built later on the task manager, so Calculated stays false and GetNextTile
		// returns the target unchanged until then.
		TaskManager.Instance.Post((o, f) =>
		{
			recalculatePaths();
		});
	}

	/// <summary>
	/// Shared static buffer, so GetPathTarget must not be called from several threads at once.
	/// </summary>
	static List<FarmTileId> tempTileList = new List<FarmTileId>(16);

	/// <summary>
	/// Picks a random cell within Manhattan distance 4 that has a route; returns the input cell
	/// when it is unknown or nothing qualifies.
	/// </summary>
	public FarmTileId GetPathTarget(FarmTileId currentTile)
	{
		short currentIndex;
		if (!cellDict.TryGetValue(currentTile, out currentIndex))
			return currentTile;
		
		tempTileList.Clear();
		for (int i = -MaxManhattanDistance; i <= MaxManhattanDistance; i++)
		{
			// A diamond of radius 4: at i = ±4 only j = 0, at i = 0 j runs -4..4, 40 cells besides
			// the centre.
			int extent = MaxManhattanDistance - Math.Abs(i);
			for (int j = -extent; j <= extent; j++)
			{
				FarmTileId nextTile = currentTile + new Int2(i, j);
				if (nextTile == currentTile)
					continue;
				
				// we have to filter whether we can reach the filtered final tile first because Manhattan spread does not account
				// for wall barriers, etc.
				short toIndex;
				if (!cellDict.TryGetValue(nextTile, out toIndex))
					continue;
				
				// no route to target
				if (routeMatrix[currentIndex, toIndex] == -1)
					continue;

				tempTileList.Add(nextTile);
			}
		}

		if (tempTileList.Count == 0)
			return currentTile;
		
		return GameMath.PickOne(tempTileList);
	}

	public bool HasTile(FarmTileId tile)
	{
		return cellDict.ContainsKey(tile);
	}

	public void Destroy()
	{
		destroyed = true;
	}

	/// <summary>
	/// Returns the farthest cell on the route that can be walked to in a straight line, or the
	/// target itself when it is unknown, unreachable or paths are not ready.
	/// </summary>
	public FarmTileId GetNextTile(FarmTileId from, FarmTileId to)
	{
		if (!pathsCalculated)
			return to;
		
		short fromIndex;
		if (!cellDict.TryGetValue(from, out fromIndex))
			return to;

		short toIndex;
		if (!cellDict.TryGetValue(to, out toIndex))
			return to;
		
		// if we can walk there directly, just move there
		if (directPathMatrix[fromIndex, toIndex])
			return to;

		int fromTo = routeMatrix[fromIndex, toIndex];

		// target tile cannot be reached
		if (fromTo == -1)
			return to;
		
		int x = fromTo;
		
		// Walks back through intermediate cells until one is directly walkable from the start;
		// stops when the chain ends or repeats.
		while (true)
		{
			if (directPathMatrix[fromIndex, x])
			{
				return cellList[x];
			}

			x = fromTo;
			fromTo = routeMatrix[fromIndex, fromTo];
			
			if (fromTo == -1 || x == fromTo)
				break;
		}

		return cellList[x];
	}

	/// <summary>
	/// Fills routeMatrix from 4-neighbour adjacency, relaxes it, then marks straight-line walkable
	/// pairs.
	/// </summary>
	private void recalculatePaths(bool doInit = true, bool doFloyd = true)
	{
		adjacencyMatrix = new short[itemCount, itemCount];

		// initialize all matrices
		if (doInit)
		{
			for (short i = 0; i < itemCount; i++)
			{
				for (short j = 0; j < i; j++)
				{
					// squares are not adjacent to each other - no point in going towards
					routeMatrix[i, j] = -1;
					routeMatrix[j, i] = -1;
				}

				// start at current square
				routeMatrix[i, i] = i;
			
				// initialize square adjacency matrix
				for (short j = 0; j <= i; j++)
				{
					adjacencyMatrix[j, i] = itemCount;
					adjacencyMatrix[i, j] = itemCount;

					CheckAdjacency(j, i);
				}
			}
		}

		if (doFloyd)
		{
			FloydWarshall();
			CheckDirectPaths();
		}
		
		// don't store the matrix anymore since it's not going to change anyway
		// doesn't help the memory footprint though
		adjacencyMatrix = null;

		pathsCalculated = true;
	}

	public bool Calculated
	{
		get { return pathsCalculated; }
	}

	public bool Destroyed
	{
		get { return destroyed; }
	}

	private void CheckDirectPaths()
	{
		for (short i = 0; i < itemCount; i++)
		{
			var tile1 = cellList[i];
			for (short j = 0; j <= i; j++)
			{
				if (destroyed)
					return;
				
				if (i == j)
				{
					directPathMatrix[i, j] = true;
					continue;
				}
		
				var tile2 = cellList[j];
				if (FarmTileId.ManhattanDistance(tile1, tile2) > MaxManhattanDistance)
				{
					directPathMatrix[i, j] = false;
					directPathMatrix[j, i] = false;
				}
				else
				{
					directPathMatrix[i, j] = directPathMatrix[j, i] = Walkable(tile1, tile2);
				}
			}
		}
	}

	/// <summary>
	/// Samples the segment one unit at a time and rejects it if any sample, or a point 0.4 units
	/// off in any of the four directions, lands outside known cells.
	/// </summary>
	private bool Walkable(FarmTileId q1, FarmTileId q2)
	{
		const float errorMargin = 0.1f;
		const float errorScaled = errorMargin * 2f;
		const float errorDouble = 2f;
				
		Int2 pBot1 = q1.WorldTile;
		Int2 pBot2 = q2.WorldTile;

		Vector2 direction = pBot2 - pBot1;
		float magnitude = direction.magnitude;

		// we expect no barriers longer than this to avoid jumping over stuff
		if (magnitude > 4 * 2)
			return false;

		direction = direction.normalized;

		for (float x = 0; x < magnitude; x++)
		{
			Vector2 p = pBot1 + direction * x;
			FarmTileId offset = new FarmTileId(new Int2(Mathf.RoundToInt(p.x), Mathf.RoundToInt(p.y)));
			if (!cellDict.ContainsKey(offset))
				return false;
			
			// point is near a wall
			for (int k = 0; k < 4; k++)
			{
				Vector2 diffByEpsilon = Int2.RotateCW(Int2.Right, k) * errorDouble * errorScaled;

				Vector2 p3 = p + diffByEpsilon;
				FarmTileId offsetWall = new FarmTileId(new Int2(Mathf.RoundToInt(p3.x), Mathf.RoundToInt(p3.y)));
				if (offset == offsetWall)
					continue;
				
				if (!cellDict.ContainsKey(offsetWall))
					return false;
			}
		}

		return true;
	}

	void CheckAdjacency(short from, short to)
	{
		FarmTileId fromTile = cellList[from];
		FarmTileId toTile = cellList[to];

		var offset = fromTile - toTile;
		
		// adjacency by sum diff
		int sum = offset.SumAbsCoords;
		
		// can we even reach this cell in 1 step?
		if (sum == 1)
		{
			adjacencyMatrix[from, to] = 1;
			adjacencyMatrix[to, from] = 1;
			
			// Each entry holds the next cell towards the other end, so adjacent cells route
			// straight to each other.
			routeMatrix[to, from] = from;
			routeMatrix[from, to] = to;
		}
	}

	int IEqualityComparer<FarmTileId>.GetHashCode(FarmTileId obj)
	{
		return obj.GetHashCode();
	}

	bool IEqualityComparer<FarmTileId>.Equals(FarmTileId x, FarmTileId y)
	{
		return x == y;
	}
	
	// algorithm body from:
	//	https://www.geeksforgeeks.org/floyd-warshall-algorithm-dp-16/
	void FloydWarshall()
	{
		// Adding vertices individually
		for (short r = 0; r < itemCount; r++)
		{
			for (short q = 0; q < itemCount; q++)
			{
				if (r == q)
					continue;
				
				// Checked inside the loop so Destroy aborts the background calculation quickly;
				// pathsCalculated is still set afterwards.
				if (destroyed)
					return;
				
				FarmTileId cellR = cellList[r];
				FarmTileId cellQ = cellList[q];
				if (FarmTileId.ManhattanDistance(cellQ, cellR) > MaxManhattanDistance)
				{
					continue;
				}

				short adjacencyRQ = adjacencyMatrix[r, q];
				for (short p = 0; p < q; p++)
				{
					if (p == r)
						continue;
					
					FarmTileId cellP = cellList[p];
					if (FarmTileId.ManhattanDistance(cellP, cellR) > MaxManhattanDistance)
					{
						continue;
					}

					short adjacencyPR = adjacencyMatrix[p, r];

					short newDist = (short) (adjacencyPR + adjacencyRQ);
					if (adjacencyMatrix[p, q] > newDist)
					{
						adjacencyMatrix[p, q] = newDist;
						adjacencyMatrix[q, p] = newDist;
						
						routeMatrix[p, q] = r;
						routeMatrix[q, p] = r;
					}
				}
			}
		}
	}
}
