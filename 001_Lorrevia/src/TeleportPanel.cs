using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using Logic.Farm;
using Logic.Farm.Buildings;
using Logic.Farm.Contents;
using Lorrevia.Utils;
using TMPro;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.EventSystems;
using UnityEngine.Rendering;
using UnityEngine.Tilemaps;
using UnityEngine.U2D;
using UnityEngine.UI;
using static Lorrevia.Utils.SceneUtils;

/// <summary>
/// Full-screen teleport map: it renders a minimap texture of the farm, lays chunk images over it,
/// places icons for the local player, remote players and farmhands, and adds one button per
/// teleport point that moves the local player there and closes the panel.
/// </summary>
internal class TeleportPanel : MilkPanel
{
    [Header("Teleport Properties")]
    public GameObject ButtonPrefab;
    public GameObject ButtonRoot;
    public GridLayoutGroup MapChunksRoot;
    public GameObject PlayerPrefab;
    public GameObject RemotePlayerPrefab;
    public GameObject FarmhandPrefab;
    public SpriteAtlas ChunkAtlas;
    public RawImage RawImage;
	
    /// <summary>
    /// Farm size in tiles, not pixels. It is set by GenerateTexture and multiplied by TileSize to
    /// size the render texture.
    /// </summary>
    private Int2 textureSize;
    /// <summary>
    /// Pixels per tile in the render texture, which is also the cell size of the temporary tilemap
    /// grid, so one tile maps to one 8x8 pixel block.
    /// </summary>
    private const int TileSize = 8;

    /// <summary>
    /// A teleport button whose index equals this value is selected instead of given a click
    /// handler. The value -2 selects the buttons that have index -1, which are the entries that are
    /// not Building.
    /// </summary>
    public int CurrentTeleportIndex = -1;

	/// <summary>
	/// Cycles through nine fixed colours by index. For example, index 10 gives 10 % 9 = 1, which is
	/// the second colour.
	/// </summary>
	public static Color GetColor(int index)
	{
		Color[] colors = new Color[]
		{
			new Color(0.90588236f, 0.21176471f, 0.21176471f),
			new Color(0.6666667f, 0.21176471f, 0.90588236f),
			new Color(0.23529412f, 0.41960785f, 0.3137255f),
			new Color(1f, 0.4745098f, 0f),
			new Color(0.45490196f, 0.52156866f, 0.039215688f),
			new Color(0.06666667f, 0.6039216f, 0.07058824f),
			new Color(0.23529412f, 0.23529412f, 0.41960785f),
			new Color(0.4862745f, 0.13333334f, 0.13333334f),
			new Color(0f, 0.5019608f, 1f),
		};

		return colors[index % colors.Length];
	}


	/// <summary>
	/// Compares b2 to b1 rather than b1 to b2, so the sort runs by descending z: the building with
	/// the larger z comes first.
	/// </summary>
	private int CompareTeleport(BaseBuilding b1, BaseBuilding b2)
	{
		return b2.WorldPosition.z.CompareTo(b1.WorldPosition.z);
	}

	/// <summary>
	/// Collects AdventureStop internal buildings and regular Buildings whose interaction is
	/// Teleport. Anything else in FarmData.Buildings is skipped.
	/// </summary>
	private List<BaseBuilding> getTeleportBuildings()
	{
		var res = new List<BaseBuilding>();

		foreach (var b in StageScript.Instance.FarmData.Buildings)
		{
			if (b is InternalBuilding)
			{
				if ((b as InternalBuilding).Definition.InternalType == InternalBuildingTypes.AdventureStop)
					res.Add(b);
			}
			else
			{
				var building = b as Building;
				if (building == null)
					continue;
					
				if (building.Definition.Interaction == BuildingDefinition.BuildingInteractions.Teleport)
					res.Add(building);
			}
		}

        // sort by depth, furthest first
		res.Sort(new Comparison<BaseBuilding>(CompareTeleport));
		return res;
	}

    /// <summary>
    /// Spawns one icon under ButtonRoot for each Building with the Farmhand interaction. It hands
    /// the icon the root and the farmhand, and keeps no reference, so these icons live as long as
    /// ButtonRoot.
    /// </summary>
    private void LoadFarmhands()
    {
        var farmHandBuildings = new List<BaseBuilding>();
        foreach (var b in StageScript.Instance.FarmData.Buildings)
        {
            var building = b as Building;
            if (building == null)
                continue;

            if (building.Definition.Interaction == BuildingDefinition.BuildingInteractions.Farmhand)
            {
                var farmHandIcon = UnityEngine.Object.Instantiate(FarmhandPrefab, ButtonRoot.transform).GetComponent<TeleportPanelFarmhandIcon>();
                farmHandIcon.ButtonRoot = ButtonRoot;
                farmHandIcon.Farmhand = building.Farmhand;
            }
        }
    }
    /// <summary>
    /// Builds the whole panel in order. It renders the minimap texture first, then yields to the
    /// end of the frame. After that it reads the rect sizes and creates the chunk images,
    /// farmhands, local player icon, remote player icons and teleport buttons.
    /// </summary>
    IEnumerator minimapCoroutine() {
		GenerateTexture();
        
        yield return new WaitForEndOfFrame();

        LoadChunkMaps();
        LoadFarmhands();

        var teleportButtons = getTeleportBuildings();

        StringBuilder sb = new StringBuilder();
        RectTransform buttonRootRT = ButtonRoot.GetComponent<RectTransform>();

        var playerPosition = StageScript.Instance.LocalPlayer.transform.position;
        GameObject buttonInstance = UnityEngine.Object.Instantiate(PlayerPrefab, ButtonRoot.transform);
        // Calculate the position in the UI
        Vector2 position = new Vector2(playerPosition.x / GameGlobals.FarmWorldSize.x, playerPosition.z / GameGlobals.FarmWorldSize.y);
        // World position as a fraction of world size, scaled to the root's rect. For example, x =
        // 64 in a 128-wide world puts the icon at half the root's width from its anchor.
        position.x *= buttonRootRT.rect.width;
        position.y *= buttonRootRT.rect.height;

        // setup the player the player icon to reflect in the view the orientation and show the camera direction
        buttonInstance.GetComponent<RectTransform>().anchoredPosition = position;

        // Both yaws are shifted by -45 degrees and applied about -forward. For example, an avatar
        // yaw of 135 rotates the Avatar child by 90 degrees.
        var av = StageScript.Instance.LocalPlayer.transform.rotation.eulerAngles.y - 45;
        var cam = Camera.main.transform.rotation.eulerAngles.y - 45;
        // Either child may be absent from the prefab; each rotation is only applied when its child
        // is found.
        var avatar = buttonInstance.GetChild("Avatar", false, false);
        if(avatar != null)
            avatar.transform.localRotation = Quaternion.AngleAxis(av, -Vector3.forward);

        var camAv = buttonInstance.GetChild("Camera", false, false);
        if (camAv != null)
            camAv.transform.localRotation = Quaternion.AngleAxis(cam, -Vector3.forward);

        // These handlers are removed again in OnDestroy, so remote icons are rebuilt whenever a
        // player joins or leaves while the panel is open.
        StageScript.Instance.OnPlayerAdded += RefreshPlayers;
        StageScript.Instance.OnPlayerRemoved += RefreshPlayers;
        CreateRemotePlayerIcons();

        for (int i = 0; i < teleportButtons.Count; i++)
		{
			var b = teleportButtons[i];
			buttonInstance = UnityEngine.Object.Instantiate(ButtonPrefab, ButtonRoot.transform);
			// Remote player icons take sibling indices from 0, so this offset of 100 keeps the
			// teleport buttons later in the hierarchy, where the UI draws them on top.
			buttonInstance.transform.SetSiblingIndex(100 + i);

			// The StringBuilder is reused across iterations, so it is emptied before each label is
			// built.
			sb.Length = 0;
			int teleportIndex = -1;
			Color color = Color.white;
			if (b is Building)
			{
				// A Building uses its teleport index for both colour and label, and the label is
				// 1-based. For example, index 0 gets the first colour and shows "1".
				teleportIndex = (int)((Building)b).TeleportIndex;
				color = GetColor(teleportIndex);
				sb.AppendNumber(teleportIndex + 1);
			}
			else
			{
				// The overlay is fully transparent and the label is the localized bus snippet,
				// while teleportIndex stays -1.
				color = new Color(1f, 1f, 1f, 0f);
				sb.Append(Localization.GetSnippet("{Bus}"));
			}

			setupButton(buttonInstance, sb, color);

			Button button = buttonInstance.GetComponent<Button>();

			// setup the button to trigger the teleport when selected or simply show it for the current position
			bool currentIndex = teleportIndex == CurrentTeleportIndex;
			// The current position's button is only highlighted and gets no listener. Because b is
			// declared inside the loop, each lambda captures its own building.
			if (currentIndex)
				button.Select();
			else
				button.onClick.AddListener(() => selectItem(b));

            // With CurrentTeleportIndex at -2, every non-Building teleport button is selected as
            // well.
            if (teleportIndex == -1 && CurrentTeleportIndex == -2)
				button.Select();
			
			// Calculate the position in the UI
			position = new Vector2(b.WorldPosition.x / GameGlobals.FarmWorldSize.x, b.WorldPosition.z / GameGlobals.FarmWorldSize.y);
			position.x *= buttonRootRT.rect.width;
			position.y *= buttonRootRT.rect.height;
			// Uses the same world-to-rect mapping as the player icon, from the building's x and z.
			buttonInstance.GetComponent<RectTransform>().anchoredPosition = position;
		}
        
    }
    /// <summary>
    /// Remote player icons currently shown, kept so they can be destroyed when the player list
    /// changes.
    /// </summary>
    List<GameObject> remotePlayers = new List<GameObject>();

    /// <summary>
    /// The added or removed player is ignored; the whole remote icon set is rebuilt.
    /// </summary>
    private void RefreshPlayers(PlayerScript ps)
    {
        CreateRemotePlayerIcons();
    }
    /// <summary>
    /// Destroys the previous icons, skipping entries Unity already destroyed, and then creates one
    /// icon for each remote player. The local player is skipped because it has its own icon.
    /// </summary>
    private void CreateRemotePlayerIcons()
    {
        foreach (var rp in remotePlayers)
            if (rp != null)
                Destroy(rp);
        remotePlayers.Clear();

        RectTransform buttonRootRT = ButtonRoot.GetComponent<RectTransform>();

        int index = 0;
        foreach (var p in StageScript.Instance.Players)
        {
            if (!p.IsRemote)
				continue;

			var playerPosition = p.transform.position;
			var buttonInstance = UnityEngine.Object.Instantiate(RemotePlayerPrefab, ButtonRoot.transform);
			var remoteIcon = buttonInstance.GetComponent<TeleportPanelRemotePlayerIcon>();
			remoteIcon.ButtonRoot = ButtonRoot;
			remoteIcon.Player = p;

			// Sibling indices start at 0 for each rebuild, which puts remote icons ahead of the
			// local player icon and the teleport buttons in draw order.
			buttonInstance.transform.SetSiblingIndex(index++);

            remotePlayers.Add(buttonInstance);
        }
	}


    /// <summary>
    /// Sets a provisional aspect ratio from world size before the coroutine starts. GenerateTexture
    /// replaces it later with the tile-count ratio.
    /// </summary>
    public override void Start()
    {
        base.Start();

        var gv = GameGlobals.FarmWorldSize;
        var aspectRatio = gv.x / gv.y;
        RawImage.GetComponentInParent<AspectRatioFitter>().aspectRatio = aspectRatio;

        StartCoroutine(minimapCoroutine());
	}

	/// <summary>
	/// Fills a grid layout with one image per chunk, row by row. The column count is the chunk
	/// count in x, and the cell size divides the RawImage rect evenly. For example, a
	/// 400-pixel-wide image with 4 chunk columns gives 100-pixel cells.
	/// </summary>
	private void LoadChunkMaps()
	{
		var fd = StageScript.Instance.FarmData;

		var size = GameGlobals.FarmChunkSize.x;
		var height = GameGlobals.FarmChunkSize.y;

		MapChunksRoot.constraintCount = size;
		var rT = RawImage.GetComponent<RectTransform>();
		var cellSize = new Vector2(rT.rect.width / size, rT.rect.height / height);
		MapChunksRoot.cellSize = cellSize;

		for (int y = 0; y < GameGlobals.FarmChunkSize.y; y++)
			for (int x = 0; x < GameGlobals.FarmChunkSize.x; x++)
			{
				var chunk = fd.GetChunk(new Int2(x, y));
				// The chunk definition Id names the GameObject and also selects its sprite from
				// ChunkAtlas.
				var go = new GameObject(chunk.Definition.Id, typeof(RectTransform));
				var image = go.AddComponent<Image>();
				// Raycasts are disabled so these images do not block clicks meant for the buttons
				// drawn above them.
				image.raycastTarget = false;
				image.sprite = ChunkAtlas.GetSprite(chunk.Definition.Id);
				// Locked chunks are tinted a translucent brown; unlocked chunks keep the default
				// white tint.
				if (!chunk.IsUnlocked)
					image.color = new Color(0.6f, 0.5f, 0.3f, 0.5f);

				go.transform.SetParent(MapChunksRoot.transform, false);
			}
	}

	// setup the buttons tooltip
	private static void setupButton(GameObject buttonInstance, StringBuilder text, Color color)
	{
		TextMeshProUGUI textMesh = buttonInstance.GetComponentInChildren<TextMeshProUGUI>();
		textMesh.SetText(text);

		Image overlay = buttonInstance.GetComponentInChildWithSuffix<Image>("Overlay", false);
		overlay.color = color;
	}


	// teleport the player to a defined position
	private void selectItem(BaseBuilding b)
	{
		// Deferred to the end of the frame. The teleport only happens if the building is still in
		// FarmData, but the player is always resumed and the panel popped.
		StartCoroutine(Coroutines.DelayUntilEndOfFrame(() =>
		{
			if (StageScript.Instance.FarmData.Buildings.Contains(b))
				StageScript.Instance.LocalPlayer.TeleportTo(b);
			
			StageScript.Instance.LocalPlayer.Resume();
			PanelManager.Instance.Pop();
		}));
	}

	#region Minimap
	/// <summary>
	/// Visual category of a tile on the minimap. It chooses a block of tiles through
	/// GetTileIndexOffset and decides which neighbours blend together.
	/// </summary>
	private enum MinimapTileState
	{
		Empty,
		UsedLand,
		Animal,
		Tree,
		Road,
		Decoration,
		Flower,
		Building,
		House,
		Pond,
		Fuel,
		Quest,
	}

	/// <summary>
	/// One connected area of tiles that share the same shop item definition, built by the flood
	/// fill in GenerateMapIcons.
	/// </summary>
	private class TileItemsGroup
	{
		public FarmItemDefinition Definition;
		public List<FarmTileId> Tiles;
		public TileItemsGroup(FarmItemDefinition def, List<FarmTileId> tiles)
		{
			Tiles = tiles;
			Definition = def;
		}
	}


	// PRETTY HACKY, prepares an image for minimap
	// 1) places a camera which covers the whole farm
	// 2) renders a minimaptils in following way - tile is empty: w/o map or w/ internal flooring
	// - is land with crop
	// - has building w/o farmfield
	// - has building w/ farmfield
	// - is animal buildings
	private void GenerateTexture()
	{
		// For example, 4x4 chunks of 16x16 tiles give 64x64 tiles, a 512x512 texture, an
		// orthographic size of 256 and a camera at (256, 256, -20), so the view exactly covers the
		// tilemap.
		var chunkCount = GameGlobals.FarmChunkSize;
		var chunkSize = GameGlobals.ChunkSize;
		Int2 size = chunkCount * chunkSize;
		textureSize = size;

		var tilemapDefinition = Resources.Load<TilemapDefinition>("MinimapTilemap");

		var renderTexture = new RenderTexture(TileSize * textureSize.x, TileSize * textureSize.y, 0, RenderTextureFormat.Default, RenderTextureReadWrite.Linear);
		
		GameObject tileMapGO = new GameObject("Tilemap");
		tileMapGO.layer = GameGlobals.LayerPreview;
		Grid grid = tileMapGO.AddComponent<Grid>();
		grid.cellSize = new Vector3(TileSize, TileSize, 0);

		GameObject cameraGo = new GameObject("Camera");
		Camera camera = cameraGo.AddComponent<Camera>();
		camera.targetTexture = renderTexture;
		// The camera only sees the preview layer, which the temporary tilemap and icons are put
		// on.
		camera.cullingMask = 1 << GameGlobals.LayerPreview;
		camera.orthographic = true;

		camera.allowHDR = false;
		camera.orthographicSize = textureSize.y * TileSize * 0.5f;
		camera.transform.position = new Vector3(
			textureSize.x * TileSize * 0.5f,
			textureSize.y * TileSize * 0.5f,
			-20);
		camera.clearFlags = CameraClearFlags.SolidColor;
		// Clears to transparent, so empty cells leave the chunk images visible beneath.
		camera.backgroundColor = new Color(0, 0, 0, 0);

		Tilemap tileMap = tileMapGO.AddComponent<Tilemap>();
		TilemapRenderer tileMapRenderer = tileMapGO.AddComponent<TilemapRenderer>();
		for (var x = 0; x < size.x; x++)
			for (var y = 0; y < size.y; y++)
			{
				FarmTileId id = new FarmTileId(new Int2(x, y));
				int rotation;

				int index = GetTileIndex(id, out rotation);
				// A negative index leaves the cell with no tile. A nonzero rotation turns the tile
				// in steps of 90 degrees about Vector3.back.
				tileMap.SetTile(new Vector3Int(x, y, 0), index >= 0 ? tilemapDefinition.Tiles[index] : null);
				if(rotation != 0)
					tileMap.SetTransformMatrix(new Vector3Int(x, y, 0), Matrix4x4.Rotate(Quaternion.AngleAxis(90 * rotation, Vector3.back)));
			}

		tileMap.RefreshAllTiles();

		// Icons are parented to the tilemap object, so the one Render below captures them and the
		// Destroy call removes them.
		GenerateMapIcons(tileMapGO);

		// Renders once into the texture, then detaches it. The texture outlives the camera and
		// tilemap and is freed in OnDestroy.
		camera.Render();
		camera.targetTexture = null;

		UnityEngine.Object.Destroy(cameraGo);
		UnityEngine.Object.Destroy(tileMapGO);

		RawImage.texture = renderTexture;
		RawImage.GetComponentInParent<AspectRatioFitter>().aspectRatio = (float)size.x / (float)size.y;
	}

	/// <summary>
	/// Flood-fills connected tiles of crops, trees, animals, ponds and flowers that share one
	/// definition into groups. For each group of at least 12 tiles it places a darkened item sprite
	/// at the centroid, using the largest square that still fits inside the group.
	/// </summary>
	private void GenerateMapIcons(GameObject parent)
	{
		var chunkCount = GameGlobals.FarmChunkSize;
		var chunkSize = GameGlobals.ChunkSize;
		Int2 size = chunkCount * chunkSize;

		var items = new List<TileItemsGroup>();
		var tilesVisited = new Dictionary<FarmTileId, TileItemsGroup>();
		var tilesToVisit = new List<FarmTileId>();

		TileItemsGroup group = null;
		// merge all items into groups
		for (int x = 0; x < size.x; x++)
			for (int y = 0; y < size.y; y++)
			{
				var id = new FarmTileId(new Int2(x, y));
				var tile = StageScript.Instance.FarmData.GetTile(id);
				if (tile == null || !tile.Chunk.IsUnlocked || tile.IsEmpty)
					continue;
				var contentsType = tile.Contents.Category;
				switch (contentsType)
				{
					case FarmTileContentsType.Crop:
					case FarmTileContentsType.Tree:
					case FarmTileContentsType.Animal:
					case FarmTileContentsType.Pond:
					case FarmTileContentsType.Flower:
						{
							var definition = tile.Contents.ShopItemDefinition;
							// A tile already absorbed by an earlier group's flood fill does not
							// start a new group.
							if (tilesVisited.ContainsKey(id))
								break;

							group = new TileItemsGroup(definition, new List<FarmTileId>());
							group.Tiles.Add(id);
							items.Add(group);
							tilesVisited.Add(id, group);

							// lets try to expand 
							tilesToVisit.Clear();
							tilesToVisit.Add(id + Int2.Down);
							tilesToVisit.Add(id + Int2.Up);
							tilesToVisit.Add(id + Int2.Left);
							tilesToVisit.Add(id + Int2.Right);
							while (tilesToVisit.Count > 0)
							{
								// Pops from the end of the list, so the fill runs depth-first.
								// Tiles that are missing, locked or empty end the search in that
								// direction.
								var tileToVisit = tilesToVisit[tilesToVisit.Count - 1];
								tilesToVisit.RemoveAt(tilesToVisit.Count - 1);
								if (tilesVisited.ContainsKey(tileToVisit))
									continue;

								var tileNeighbour = StageScript.Instance.FarmData.GetTile(tileToVisit);
								if (tileNeighbour == null || !tileNeighbour.Chunk.IsUnlocked || tileNeighbour.IsEmpty)
									continue;

								switch (tile.Contents.Category)
								{
									case FarmTileContentsType.Crop:
									case FarmTileContentsType.Tree:
									case FarmTileContentsType.Animal:
									case FarmTileContentsType.Pond:
									case FarmTileContentsType.Flower:
										{
											// Neighbours join only when they hold the same
											// definition instance.
											if (tileNeighbour.Contents.ShopItemDefinition != definition)
												continue;
											var neighbourGroup = group;

											group.Tiles.Add(tileToVisit);
											tilesVisited.Add(tileToVisit, group);
											// Pushes every border neighbour that is not yet in a
											// group or already waiting, which stops tiles being
											// queued twice.
											for (var border = Border.Top; border <= Border.Left; border++)
											{
												var offset = BorderHelper.GetBorderOffset(border);
												var neighbourId = tileToVisit + offset;
												if (tilesVisited.ContainsKey(neighbourId))
													continue;
												if (tilesToVisit.Contains(neighbourId))
													continue;
												tilesToVisit.Add(neighbourId);
											}
											break;
										}
									default:
										break;
								}
							}

							group = null;
							
							break;
						}
					default:
						break;
				}
			}

		// generate the rects and add the icons
		foreach (var item in items)
		{
			// Groups under 3 * 4 = 12 tiles get no icon.
			if (item.Tiles.Count < 3 * 4)
				continue;

            Int2 max = new Int2(int.MinValue, int.MinValue);
			Int2 min = new Int2(int.MaxValue, int.MaxValue);
			Vector2 center = Vector2.zero;
			foreach (var id in item.Tiles)
			{
				max = Int2.Max(max, id.WorldTile);
				min = Int2.Min(min, id.WorldTile);
				// Summing tile coordinates and dividing by the count gives the group's centroid in
				// tile units.
				center += id.WorldTile;
			}
			center /= item.Tiles.Count;

			// Tries square sizes from 6 down to 2 and keeps the first that fits. For example, with
			// the centre at 10.5 and scale 6, the test spans floor(7.62) = 7 to floor(13.38) = 13;
			// with scale 2 it spans 9 to 11.
			for (int scale = 6; scale >= 2; scale--)
			{
				// 1) check it it fits
				var allIn = true;
				int minX = Mathf.FloorToInt(center.x - scale * 0.48f);
				int maxX = Mathf.FloorToInt(center.x + scale * 0.48f);
				int minY = Mathf.FloorToInt(center.y - scale * 0.48f);
				int maxY = Mathf.FloorToInt(center.y + scale * 0.48f);
				for (int x = minX; x <= maxX; x++)
				{
					for (int y = minY; y <= maxY; y++)
					{
						var id = new FarmTileId(new Int2(x, y));
						TileItemsGroup iG;
						// The square fits only if every tile in it belongs to this same group.
						if (!tilesVisited.TryGetValue(id, out iG))
						{
							allIn = false;
							break;
						}
						if (iG != item)
						{
							allIn = false;
							break;
						}
					}
					if(!allIn)
						break;
				}

				if (!allIn)
					continue;

				var lgo = new GameObject();
				lgo.layer = GameGlobals.LayerPreview;
				// The +0.5 moves from the tile corner to the tile centre. A z of -0.1 puts the
				// icon just in front of the tilemap as seen from the camera.
				lgo.transform.position = new Vector3((center.x + 0.5f) * (TileSize), (center.y + 0.5f) * (TileSize), -0.1f);
				lgo.transform.parent = parent.transform;
				lgo.transform.localScale = new Vector3(scale * (TileSize), scale * (TileSize), 1);

				var renderer = lgo.AddComponent<SpriteRenderer>();
				renderer.sprite = SpriteLibrary.GetSprite(item.Definition.SpriteId);
				renderer.color = new Color(0f, 0f, 0f, 0.55f);


				break;
			}
		}

	}

	/// <summary>
	/// Returns a tile index, or -1 for a missing or locked tile. Road contents use the road layout;
	/// every other tile, empty or not, uses the neighbour-blending layout.
	/// </summary>
	private int GetTileIndex(FarmTileId tileId, out int rotation)
	{
		var tile = StageScript.Instance.FarmData.GetTile(tileId);
		if (tile == null || !tile.Chunk.IsUnlocked)
		{
			rotation = 0;
			return -1;
		}

		if (!tile.IsEmpty)
		{
			var contentsType = tile.Contents.Category;
			switch (contentsType)
			{
				case FarmTileContentsType.Road:
					return GetRoadTileIndex(tile.Contents as FarmRoad, out rotation);
			}

			return GetStandardTileIndex(tile, out rotation);
		}

		return GetStandardTileIndex(tile, out rotation);
	}

	/// <summary>
	/// Start of each state's block in the minimap tile list. States not listed here share
	/// UsedLand's offset of 6.
	/// </summary>
	private int GetTileIndexOffset(MinimapTileState viewState)
	{
		switch (viewState)
		{
			case MinimapTileState.Empty: return 0;
			case MinimapTileState.UsedLand: return 6;
			case MinimapTileState.Pond: return 36;
			case MinimapTileState.Building: return 21;
			case MinimapTileState.House: return 51;
			case MinimapTileState.Fuel: return 66;
			case MinimapTileState.Quest: return 81;
		}

		return 6;
	}

	/// <summary>
	/// Maps a tile to its minimap state. For animal fields and ponds it also sets id to the field
	/// or pond id, and for every other case id stays 0. Quest items are drawn as Quest instead of
	/// their usual state.
	/// </summary>
	private static MinimapTileState GetViewState(FarmTile ft, out uint id)
	{
		id = 0;
		switch (ft.Floor)
		{
			case FarmTileState.Building:
				// tree is hack, we end up here cause it's a building
				if (ft.Contents is FarmTree)
				{
					if (ft.FarmData.IsQuestItem(ft.Contents.ShopItemDefinition))
						return MinimapTileState.Quest;
					return MinimapTileState.Tree;
				}
				else if (ft.Contents is FarmRoad)
				{
					return MinimapTileState.Road;
				}
				else if (ft.Contents is HouseBuildingTileContents)
				{
					return MinimapTileState.House;
				}
				else if (ft.Contents is BuildingTileContents && ((BuildingTileContents)ft.Contents).Building.Definition.Interaction == BuildingDefinition.BuildingInteractions.RefillFuel)
				{
					return MinimapTileState.Fuel;
				}

				return MinimapTileState.Building;
			case FarmTileState.Plow:
				if (ft.Contents is FarmCrop && ft.FarmData.IsQuestItem(ft.Contents.ShopItemDefinition))
					return MinimapTileState.Quest;
				return MinimapTileState.UsedLand;
			case FarmTileState.Gravel:
				return MinimapTileState.UsedLand;
			case FarmTileState.Animal:
				{
					var animalField = ft.Contents as AnimalFieldContents;
					if (animalField != null)
					{
						id = animalField.Field.Id;
						if (ft.FarmData.IsQuestItem(animalField.ShopItemDefinition))
							return MinimapTileState.Quest;
					}

					return MinimapTileState.Animal;
				}

			case FarmTileState.Flower:
				if (ft.Contents != null && ft.FarmData.IsQuestItem(ft.Contents.ShopItemDefinition))
					return MinimapTileState.Quest;
				return MinimapTileState.Flower;
			case FarmTileState.Pond:
				{
					var pond = ft.Contents as PondContents;
					id = pond.Pond.Id;				
					if (ft.FarmData.IsQuestItem(pond.ShopItemDefinition))
						return MinimapTileState.Quest;

					return MinimapTileState.Pond;
				}

			case FarmTileState.Grass:
			default:
				return MinimapTileState.Empty;
		}
	}

	/// <summary>
	/// A neighbour blends in when it has the same state and no conflicting non-zero id, so two
	/// adjacent ponds with different ids stay visually separate.
	/// </summary>
	private bool ViewStateCompatible(FarmTile tile, MinimapTileState viewState, uint id, FarmTile nt, Int2 offset)
	{
		uint neighbourID;
		var neighbourViewState = GetViewState(nt, out neighbourID);
		if (neighbourViewState != viewState)
			return false;

		if (neighbourID != 0 && id != 0 && neighbourID != id)
			return false;

		// A diagonal such as (1, -1) also requires the orthogonal tiles at (1, 0) and (0, -1) to
		// exist, share a state and agree on ids.
		if (offset.SumAbsCoords == 2)
		{
			// lets check opposing neighbours of zero offset
			var tile1 = tile.FarmData.GetTile(tile.TileId + new Int2(offset.x, 0));
			if (tile1 == null)
				return false;

			var tile2 = tile.FarmData.GetTile(tile.TileId + new Int2(0, offset.y));
			if (tile2 == null)
				return false;

			uint otherId;

			var vs1 = GetViewState(tile1, out otherId);
			if (otherId != 0 && neighbourID != 0 && otherId != neighbourID)
				return false;

			uint otherId2;
			var vs2 = GetViewState(tile2, out otherId2);
			if (vs1 != vs2)
				return false;
			if (otherId2 != 0 && neighbourID != 0 && otherId2 != neighbourID)
				return false;

			if (otherId != 0 && otherId2 != 0 && otherId != otherId2)
				return false;
		}

		return true;
	}

	// based on contents type it returns proper tile index
	private int GetStandardTileIndex(FarmTile tile, out int rotation)
	{
		TileGroup tileMap;
		tileMap = new TileGroup();

		uint id;
		MinimapTileState viewState = GetViewState(tile, out id);
		if (viewState == MinimapTileState.Empty)
		{
			rotation = 0;
			return -1;
		}

		// Walks the 3x3 block around the tile, using offset (i % 3 - 1, i / 3 - 1): i = 0 is (-1,
		// -1) and i = 8 is (1, 1). Index 4 is the tile itself, and a missing neighbour skips the
		// switch, so its flag keeps its initial value.
		for (var i = 0; i < 9; i++)
		{
			if (i == 4)
				continue;
			var offset = new Int2(i % 3 - 1, i / 3 % 3 - 1);
			var nt = tile.FarmData.GetTile(tile.TileId + offset);
			if (nt == null)
				continue;

			var compatible = ViewStateCompatible(tile, viewState, id, nt, offset);
			if (compatible)
			{
				// if there is a fence and no overpassable stop we are not compatible
				Border? border = null;
				Border? border2 = null;
				// For diagonals the x test overrides the y choice in border, so border2 carries
				// the y side. Both are checked against the neighbour's fences.
				if (offset.y == -1)
					border = Border.Top;
				if (offset.y == 1)
					border = Border.Bottom;
				if (offset.x == -1)
					border = Border.Right;
				if (offset.x == 1)
					border = Border.Left;
				if(offset.x != 0 && offset.y == - 1)
					border2 = Border.Top;
				if(offset.x != 0 && offset.y == 1)
					border2 = Border.Bottom;

				if (border != null)
				{
					var fence = tile.FarmData.GetFence(nt.TileId, border.Value);
					// A fence on that border whose definition has AllowJump set makes the
					// neighbour incompatible.
					if (fence != null && fence.Definition.AllowJump)
						compatible = false;
				}
				if (border2 != null)
				{
					var fence = tile.FarmData.GetFence(nt.TileId, border2.Value);
					if (fence != null && fence.Definition.AllowJump)
						compatible = false;
				}
			}

			switch (i)
			{
				case 6:
					tileMap.topLeft = compatible;
					break;
				case 7:
					tileMap.top = compatible;
					break;
				case 8:
					tileMap.topRight = compatible;
					break;
				case 3:
					tileMap.left = compatible;
					break;
				case 5:
					tileMap.right = compatible;
					break;

				case 0:
					tileMap.bottomLeft = compatible;
					break;
				case 1:
					tileMap.bottom = compatible;
					break;
				case 2:
					tileMap.bottomRight = compatible;
					break;
			}

		}

		// Converts the eight neighbour flags into a base index and rotation. When no pattern
		// matches, index 14 is used; the state's block offset is then added.
		var index = FarmTileViewManager.GetTileIndex(tileMap, out rotation);
		if (index == -1)
			index = 14;

		return index + GetTileIndexOffset(viewState);
	}
	private int GetRoadTileIndex(FarmRoad road, out int rotation)
	{
		// Only roads whose definition has SpeedUp are drawn; other roads leave the cell empty.
		if (!road.Definition.SpeedUp)
		{
			rotation = 0;
			return -1;
		}

		FarmRoadView.SlopeData topData, bottomData, leftData, rightData;

		bool t = FarmRoadView.IsSameRoad(road, Border.Top, out topData);
		bool b = FarmRoadView.IsSameRoad(road, Border.Bottom, out bottomData);
		bool l = FarmRoadView.IsSameRoad(road, Border.Left, out leftData);
		bool r = FarmRoadView.IsSameRoad(road, Border.Right, out rightData);

		// Only the four connection flags choose the road tile; the slope data is not used here.
		int index = FarmRoadView.GetTileIndex(t, r, b, l, out rotation);

		return index;
	}

	#endregion

	/// <summary>
	/// Unsubscribes the player handlers and frees the render texture that GenerateTexture created.
	/// </summary>
	void OnDestroy()
    {
        if (StageScript.Instance != null)
        {
            StageScript.Instance.OnPlayerRemoved -= RefreshPlayers;
            StageScript.Instance.OnPlayerAdded -= RefreshPlayers;
        }

        if (RawImage.texture != null)
            Destroy(RawImage.texture);
    }

	/// <summary>
	/// Confirm clicks whichever button is selected. With nothing selected, it only resumes the
	/// player at the end of the frame and leaves the panel open.
	/// </summary>
	public void ActionOK()
    {
		if (EventSystem.current.currentSelectedGameObject != null)
		{
			var button = EventSystem.current.currentSelectedGameObject.GetComponent<Button>();
			button.onClick.Invoke();
		}
		else
		{
			StartCoroutine(Coroutines.DelayUntilEndOfFrame(() =>
			{
				StageScript.Instance.LocalPlayer.Resume();
			}));
		}
	}

	/// <summary>
	/// Resumes the player at the end of the frame and leaves the rest of the back handling to the
	/// base panel.
	/// </summary>
	public override void ActionBack()
	{
		StartCoroutine(Coroutines.DelayUntilEndOfFrame(() =>
		{
			StageScript.Instance.LocalPlayer.Resume();
		}));
		base.ActionBack();
	}

	public override void Update()
    {
        // Cancel input acts as Back, but only while the panel is interactable.
        if(Interactable && StageScript.Instance.LocalPlayer.Input.InputGroup.IsPressed((int)CharacterInput.InputActions.Cancel))
        {
            this.ActionBack();
        }

        base.Update();
	}
}
