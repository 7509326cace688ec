/*
 * Draws tile-selection outlines and a translucent placement preview for the local player, both on
 * the farm and inside the house. Awake builds a fixed pool of rectangular LineRenderer outlines.
 * Each frame, Update picks UpdateFarm or UpdateHouse, which activate, colour, size and position
 * those outlines through shared helpers that all write the one linePoints buffer, so
 * updatePointData must run right before each SetPositions that should use its result. Player
 * events rebuild the preview object when the selected shop item or carried item changes, and
 * showPreview then places previews over outlines coloured as placing or invalid. shownTiles and
 * shownPreviews record how many entries are active, so only entries whose state changes are
 * toggled.
 */
using Logic.Farm;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;
using Logic.Farm.House;
using Logic.Farm.Contents;
using Logic.Farm.Buildings;
using Logic.Farm.House.Furniture;
using Lorrevia.Utils;
using Object = UnityEngine.Object;

internal partial class SelectedTiles : MonoBehaviour
{
	/// <summary>
	/// Shared buffer of four rectangle corners. updatePointData rewrites it and SetPositions copies
	/// it into a line, so its contents hold only until the next updatePointData call from any
	/// method.
	/// </summary>
	private Vector3[] linePoints;
	/// <summary>
	/// Tilt that lays each line's local XY plane flat. Building outlines combine it with a yaw
	/// about world up, and showPreview multiplies by its inverse to recover that yaw alone.
	/// </summary>
	private Quaternion lineBaseRotation;
	/// <summary>
	/// Written by applyFenceSettings and applyHouseApplianceSettings. showPreview reads this and
	/// customPreviewRotation instead of the line transform only when its caller passes
	/// useCustomPosition.
	/// </summary>
	private Vector3 customPreviewPosition;
	private Quaternion customPreviewRotation;
	/// <summary>
	/// The base rotation is set here so it is ready before Awake runs initLines, which copies it
	/// onto every line object.
	/// </summary>
	public SelectedTiles()
	{
		this.lineBaseRotation = Quaternion.AngleAxis(90f, Vector3.right);
	}

	/// <summary>
	/// Builds MaxTiles (50) inactive line objects under this object. Each is a closed four-point
	/// loop in local space, so moving a line's transform moves its outline without rewriting the
	/// points. All lines start as a 1x1 farm tile outline.
	/// </summary>
	private void initLines()
	{
		this.linePoints = new Vector3[4];
		// The buffer must be filled before the loop, because every line copies it through
		// SetPositions.
		this.updatePointData(1, 1, false);
		this.lines = new LineRenderer[SelectedTiles.MaxTiles];
		for (int i = 0; i < SelectedTiles.MaxTiles; i++)
		{
			GameObject lineObject = new GameObject("LineBorder " + i);
			lineObject.transform.parent = base.transform;
			lineObject.transform.rotation = this.lineBaseRotation;
			lineObject.SetActive(false);
			this.lines[i] = lineObject.AddComponent<LineRenderer>();
			this.lines[i].shadowCastingMode = ShadowCastingMode.Off;
			this.lines[i].sharedMaterial = this.BorderMaterial;
			// A width of 1 at both ends times the multiplier gives a constant line width of 0.12
			// units.
			this.lines[i].startWidth = this.lines[i].endWidth = 1f;
			this.lines[i].widthMultiplier = SelectedTiles.LineWidth;
			this.lines[i].useWorldSpace = false;
			this.lines[i].alignment = LineAlignment.Local;
			this.lines[i].textureMode = LineTextureMode.Tile;
			this.lines[i].loop = true;
			this.lines[i].positionCount = 4;
			this.lines[i].numCornerVertices = 5;
			this.lines[i].SetPositions(this.linePoints);
			LineRenderer lineRenderer = this.lines[i];
			Color color = new Color(0f, 1f, 1f);
			this.lines[i].endColor = color;
			lineRenderer.startColor = color;
			this.lines[i].motionVectorGenerationMode = MotionVectorGenerationMode.Camera;
		}
	}

	/// <summary>
	/// Writes a rectangle centred on the origin, sized in tiles; a farm tile is 2 units wide and a
	/// house tile 1. Each half extent is tiles × unit / 2 minus the inset, but never below twice
	/// the inset. Example, a 3x2 farm footprint with inset 0.1: X = max(0.2, 2.9) = 2.9 and Y =
	/// max(0.2, 1.9) = 1.9. A side of 0 tiles, as fences use, gives max(0.2, -0.1) = 0.2, which
	/// makes a thin strip 0.4 wide.
	/// </summary>
	private void updatePointData(int xTiles = 1, int yTiles = 1, bool forHouse = false)
	{
		float tileUnit = (!forHouse) ? 2f : 1f;
		// Negative counts clamp to zero, so they give the same thin-strip minimum as zero.
		xTiles = Mathf.Max(0, xTiles);
		yTiles = Mathf.Max(0, yTiles);
		float inset = 0f;
		if (forHouse)
		{
			inset = SelectedTiles.LineInset_House;
		}
		else
		{
			inset = SelectedTiles.LineInset;
		}
		float halfExtentX = Mathf.Max(inset * 2f, (float)xTiles * tileUnit * 0.5f - inset);
		float halfExtentY = Mathf.Max(inset * 2f, (float)yTiles * tileUnit * 0.5f - inset);
		float lineLift = (!forHouse) ? SelectedTiles.LineOffsetY : SelectedTiles.LineOffsetY_House;
		// Points lie in the line's local XY plane because each line object is tilted 90 degrees
		// about X; local -Z then maps to world up, so -lineLift lifts the outline just above the
		// ground to avoid z-fighting.
		this.linePoints[0] = new Vector3(-halfExtentX, -halfExtentY, -lineLift);
		this.linePoints[1] = new Vector3(halfExtentX, -halfExtentY, -lineLift);
		this.linePoints[2] = new Vector3(halfExtentX, halfExtentY, -lineLift);
		this.linePoints[3] = new Vector3(-halfExtentX, halfExtentY, -lineLift);
	}

	private void setActiveBorders(int visibleLines)
	{
		for (int i = this.shownTiles; i < visibleLines; i++)
		{
			GameObject lineObject = this.lines[i].gameObject;
			if (!lineObject.activeSelf)
			{
				lineObject.SetActive(true);
			}
		}
		for (int j = visibleLines; j < this.shownTiles; j++)
		{
			GameObject lineObject = this.lines[j].gameObject;
			if (lineObject.activeSelf)
			{
				lineObject.SetActive(false);
			}
		}
		this.shownTiles = visibleLines;
	}

	/// <summary>
	/// Recolours every active line at once but, unlike setBorderColor, leaves material and layer
	/// unchanged.
	/// </summary>
	private void setActiveBordersColor(Color c)
	{
		for (int i = 0; i < SelectedTiles.MaxTiles; i++)
		{
			LineRenderer lineRenderer = this.lines[i];
			if (lineRenderer.gameObject.activeSelf)
			{
				lineRenderer.startColor = lineRenderer.endColor = c;
			}
		}
	}

	/// <summary>
	/// The colour also chooses the material and layer. Exact equality with FarmhandRangeColor
	/// selects the worker material and layer 15. MovingColor selects the move material. Any other
	/// colour selects the standard material and layer 0. Callers therefore have to pass the static
	/// colours unchanged to get these materials. showPreview later reads startColor back to decide
	/// whether a preview shows, so the colour set here also controls preview visibility.
	/// </summary>
	private void setBorderColor(int index, Color c)
	{
		LineRenderer lineRenderer = this.lines[index];
		lineRenderer.startColor = lineRenderer.endColor = c;
		if (c == SelectedTiles.FarmhandRangeColor)
		{
			lineRenderer.sharedMaterial = this.BorderWorkerMaterial;
			lineRenderer.gameObject.layer = SelectedTiles.FarmhandLayer;
		}
		else if (c == SelectedTiles.MovingColor)
		{
			lineRenderer.sharedMaterial = this.BorderMoveMaterial;
			lineRenderer.gameObject.layer = SelectedTiles.StandardLayer;
		}
		else
		{
			lineRenderer.sharedMaterial = this.BorderMaterial;
			lineRenderer.gameObject.layer = SelectedTiles.StandardLayer;
		}
	}

	/// <summary>
	/// Creates the line pool and the preview slots, and caches the shader ids used by showPreview.
	/// Start subscribes to player events after this, so these objects exist before any handler can
	/// run.
	/// </summary>
	private void Awake()
	{
		this.initLines();
		this.previews = new GameObject[SelectedTiles.MaxPreviews];
		this.previewMaterials = new List<Material>();
		this.PreviewColorHash = Shader.PropertyToID("_Color");
		this.PreviewRimColorHash = Shader.PropertyToID("_RimColor");
	}

	/// <summary>
	/// Both the farm and the house selection events go to one handler, which accepts the shared
	/// base ShopItemDefinition. The settings are read once here.
	/// </summary>
	private void Start()
	{
		StageScript.Instance.LocalPlayer.OnSelectedShopItemChanged += new Action<FarmItemDefinition>(this.OnSelectedShopItemChanged);
		StageScript.Instance.LocalPlayer.OnSelectedHouseShopItemChanged += new Action<HouseItemDefinition>(this.OnSelectedShopItemChanged);
		StageScript.Instance.LocalPlayer.OnStartMovingItem += new Action<LocalPlayerScript.MoveItemData>(this.OnStartMovingItem);
		StageScript.Instance.LocalPlayer.OnEndMovingItems += new Action(this.OnEndMovingItems);
		this.OnSettingsChanged();
	}

	private void OnSettingsChanged()
	{
		// When this flag is set, both Update paths hide every outline while the player's control
		// state is Default.
		this.expertMode = Config.GameConfig.GameConfigSection.ExpertMode;
	}

	/// <summary>
	/// Passes the carried item's definition to the selection handler so the preview shows what is
	/// being carried. A null reference or a tile without contents leaves the current preview
	/// unchanged.
	/// </summary>
	private void OnStartMovingItem(LocalPlayerScript.MoveItemData moveItem)
	{
		switch (moveItem.itemType)
		{
		case LocalPlayerScript.MoveItemData.ItemType.FarmTile:
			if (moveItem.farmTile != null && moveItem.farmTile.Contents != null)
			{
				this.OnSelectedShopItemChanged(moveItem.farmTile.Contents.ShopItemDefinition);
			}
			break;
		case LocalPlayerScript.MoveItemData.ItemType.Fence:
			if (moveItem.fence != null)
			{
				this.OnSelectedShopItemChanged(moveItem.fence.Definition);
			}
			break;
		case LocalPlayerScript.MoveItemData.ItemType.HouseTile:
			if (moveItem.houseTile != null && moveItem.houseTile.ContentsAny != null)
			{
				this.OnSelectedShopItemChanged(moveItem.houseTile.ContentsAny.Definition);
			}
			break;
		case LocalPlayerScript.MoveItemData.ItemType.Appliance:
			if (moveItem.appliance != null)
			{
				this.OnSelectedShopItemChanged(moveItem.appliance.Definition);
			}
			break;
		}
	}

	private void OnEndMovingItems()
	{
		// Null destroys the current preview and clears previewDef.
		this.OnSelectedShopItemChanged(null);
	}

	/// <summary>
	/// Uses the resources' dedicated preview prefab when one exists, otherwise the regular prefab.
	/// isPreview tells the caller whether the instance is ready to use or must be stripped down.
	/// clone is true only for farm crops and trees, whose preview is copied into every slot so
	/// several target tiles can each show one. A definition of any other kind returns null with
	/// both flags false.
	/// </summary>
	private GameObject InstantiatePreviewPrefab(ShopItemDefinition def, out bool isPreview, out bool clone)
	{
		if (def is FarmItemDefinition)
		{
			FarmItemDefinition farmItemDefinition = def as FarmItemDefinition;
			ShopResourceDefinition resources = ShopManager.GetResources(farmItemDefinition);
			GameObject prefab = (!(resources.PreviewPrefab != null)) ? resources.Prefab : resources.PreviewPrefab;
			isPreview = (resources.PreviewPrefab != null);
			clone = (farmItemDefinition.Category == ShopItemType.Crop || farmItemDefinition.Category == ShopItemType.Tree);
			return Object.Instantiate<GameObject>(prefab);
		}
		if (def is HouseItemDefinition)
		{
			HouseResourceDefinition houseResources = ShopManager.GetResources(def as HouseItemDefinition);
			GameObject prefab = (!(houseResources.PreviewPrefab != null)) ? houseResources.Prefab : houseResources.PreviewPrefab;
			isPreview = (houseResources.PreviewPrefab != null);
			clone = false;
			return Object.Instantiate<GameObject>(prefab);
		}
		isPreview = false;
		clone = false;
		return null;
	}

	/// <summary>
	/// Rebuilds the preview only when the definition changes, so a repeated selection keeps the
	/// existing objects. Teardown destroys slots from 0 up to the first empty one, which relies on
	/// slots being filled contiguously from 0.
	/// </summary>
	private void OnSelectedShopItemChanged(ShopItemDefinition def)
	{
		if (def != this.previewDef)
		{
			// The material list is cleared together with the previews, so showPreview stops
			// tinting materials of destroyed objects.
			this.previewMaterials.Clear();
			for (int i = 0; i < this.previews.Length && this.previews[i] != null; i++)
			{
				Object.Destroy(this.previews[i]);
				this.previews[i] = null;
			}
		}
		if (def != null && def != this.previewDef)
		{
			bool isPreview;
			bool clone;
			GameObject previewObject = this.InstantiatePreviewPrefab(def, out isPreview, out clone);
			// For a regular prefab, only the visuals are kept. Each mesh renderer is reparented
			// under a fresh root and loses its collider, Animation and Animator. The original
			// instance is then destroyed.
			if (!isPreview)
			{
				MeshRenderer[] meshRenderers = previewObject.GetComponentsInChildren<MeshRenderer>();
				GameObject meshRoot = new GameObject();
				meshRoot.transform.position = previewObject.transform.position;
				foreach (MeshRenderer meshRenderer in meshRenderers)
				{
					meshRenderer.transform.parent = meshRoot.transform;
					Collider attachedCollider = meshRenderer.GetComponent<Collider>();
					if (attachedCollider != null)
					{
						Object.Destroy(attachedCollider);
					}
					Animation attachedAnimation = meshRenderer.GetComponent<Animation>();
					if (attachedAnimation != null)
					{
						Object.Destroy(attachedAnimation);
					}
					Animator attachedAnimator = meshRenderer.GetComponent<Animator>();
					if (attachedAnimator != null)
					{
						Object.Destroy(attachedAnimator);
					}
				}
				// This pass runs after every mesh renderer has already been moved under meshRoot,
				// so no renderer is still nested inside another one when children are removed
				// here.
				foreach (MeshRenderer meshRenderer in meshRenderers)
				{
					SceneUtils.DestroyChildren(meshRenderer.gameObject, false);
				}
				Object.Destroy(previewObject);
				previewObject = meshRoot;
			}
			previewObject.name = "Preview";
			previewObject.transform.parent = base.transform;
			// The base preview always takes slot 0; clones fill the slots after it.
			this.previews[0] = previewObject;
			Renderer[] renderers = previewObject.GetComponentsInChildren<Renderer>();
			if (renderers.Length > 0)
			{
				// Maps each distinct source material to a single preview copy, so renderers that
				// share a material also share its copy and previewMaterials lists each copy once.
				Dictionary<Material, Material> previewCopies = new Dictionary<Material, Material>();
				int bumpMapId = Shader.PropertyToID("_BumpMap");
				int cutoffId = Shader.PropertyToID("_Cutoff");
				int mainTexId = Shader.PropertyToID("_MainTex");
				foreach (Renderer childRenderer in renderers)
				{
					Material[] sharedMaterials = childRenderer.sharedMaterials;
					foreach (Material sourceMaterial in sharedMaterials)
					{
						if (sourceMaterial == null)
						{
							// A null material gets no dictionary entry, and the next loop leaves
							// that slot empty.
							Debug.LogWarning("Null material!" + def.name);
						}
						else if (!previewCopies.ContainsKey(sourceMaterial))
						{
							// Each copy starts from PreviewMaterial and takes only the bump map.
							// It takes the main texture only when the source has a cutoff above
							// zero. Example: a cutoff of 0.5 carries the texture and the cutoff
							// across, while a cutoff of 0, or no cutoff property, keeps
							// PreviewMaterial's own texture.
							Material previewCopy = new Material(this.PreviewMaterial);
							Texture bumpMap = sourceMaterial.GetTexture(bumpMapId);
							float cutoff = 0f;
							if (sourceMaterial.HasProperty(cutoffId))
							{
								cutoff = sourceMaterial.GetFloat(cutoffId);
							}
							Texture mainTex = null;
							if (cutoff > 0f)
							{
								mainTex = sourceMaterial.GetTexture(mainTexId);
							}
							if (mainTex != null)
							{
								previewCopy.SetTexture(mainTexId, mainTex);
							}
							previewCopy.SetTexture(bumpMapId, bumpMap);
							previewCopy.SetFloat(cutoffId, cutoff);
							previewCopies.Add(sourceMaterial, previewCopy);
							this.previewMaterials.Add(previewCopy);
						}
					}
				}
				foreach (Renderer childRenderer in renderers)
				{
					// Particle renderers are disabled rather than given preview materials, so they
					// neither show nor get tinted.
					if (childRenderer is ParticleSystemRenderer)
					{
						childRenderer.enabled = false;
						continue;
					}
					childRenderer.motionVectorGenerationMode = MotionVectorGenerationMode.Camera;
					Material[] sharedMaterials = childRenderer.sharedMaterials;
					// Reading .materials makes per-renderer instances; every filled slot is then replaced
					// from the dictionary so the preview copies are used.
					Material[] materials = childRenderer.materials;
					for (int j = 0; j < sharedMaterials.Length; j++)
					{
						if (sharedMaterials[j] != null)
						{
							materials[j] = previewCopies[sharedMaterials[j]];
						}
					}
					childRenderer.materials = materials;
					childRenderer.shadowCastingMode = ShadowCastingMode.Off;
				}
			}
			// Clones are made after the material swap, so they start out with the preview
			// materials already in place.
			if (clone)
			{
				for (int k = 1; k < this.previews.Length; k++)
				{
					this.previews[k] = Object.Instantiate<GameObject>(this.previews[0]);
					this.previews[k].transform.parent = this.previews[0].transform.parent;
					this.previews[k].SetActive(false);
				}
			}
			// The new preview starts hidden; showPreview enables it only over a line coloured
			// PlacingColor or NotValidColor.
			this.previews[0].SetActive(false);
		}
		// previewDef is also updated for null, so selecting the same item again later rebuilds the
		// preview.
		this.previewDef = def;
	}

	/// <summary>
	/// Runs every frame and chooses the farm or house path from the player's IsInHouse flag.
	/// </summary>
	private void Update()
	{
		LocalPlayerScript localPlayer = StageScript.Instance.LocalPlayer;
		if (!localPlayer.IsInHouse)
		{
			this.UpdateFarm();
		}
		else
		{
			this.UpdateHouse();
		}
	}

	/// <summary>
	/// Ends in one of three states. With no current tile outside Default control, one NotValidColor
	/// outline is snapped to the player's tile id. Otherwise, when there are no targets or outlines
	/// are suppressed, everything is hidden. In the remaining case the outline shape and colour
	/// come from the work type or available action. Every path finishes by calling showPreview, and
	/// most also call CheckMoveTiles to append carried items.
	/// </summary>
	private void UpdateFarm()
	{
		LocalPlayerScript localPlayer = StageScript.Instance.LocalPlayer;
		FarmData farmData = StageScript.Instance.FarmData;
		// While working, the work's own tiles are the targets; otherwise the tiles the player can
		// currently act on are.
		List<FarmTile> targetTiles;
		if (localPlayer.State == PlayerScript.PlayerState.Working)
		{
			targetTiles = localPlayer.WorkState.WorkTiles;
		}
		else
		{
			targetTiles = localPlayer.WorkableTiles;
		}
		if (localPlayer.CurrentTile == null && localPlayer.ControlState != LocalPlayerScript.ControlStates.Default)
		{
			this.setActiveBorders(1);
			this.setBorderColor(0, SelectedTiles.NotValidColor);
			FarmTileId currentTileId = localPlayer.CurrentTileId;
			float tileHeight = localPlayer.gameObject.transform.position.y;
			// The player's height is rounded to the nearest half unit. Example: y = 1.3 gives
			// RoundToInt(2.6) = 3, so the height becomes 1.5.
			tileHeight = Mathf.RoundToInt(tileHeight * 2f) * 0.5f;
			base.transform.position = GameGlobals.GetTilePosition(currentTileId, tileHeight);
			this.updatePointData(1, 1, false);
			this.lines[0].SetPositions(this.linePoints);
			this.lines[0].transform.position = base.transform.position;
			// forceDisable keeps the previews hidden for this off-grid outline.
			this.showPreview(true, false);
			this.CheckMoveTiles(1);
		}
		else if (localPlayer.CurrentTile == null || targetTiles.Count <= 0 || StageScript.Instance.PhotoMode || localPlayer.State == PlayerScript.PlayerState.Working || (this.expertMode && localPlayer.ControlState == LocalPlayerScript.ControlStates.Default))
		{
			this.setActiveBorders(0);
			this.showPreview(false, false);
			this.CheckMoveTiles(0);
		}
		else
		{
			this.lines[0].transform.rotation = Quaternion.AngleAxis(90f, Vector3.right);
			base.transform.position = localPlayer.CurrentTile.WorldPosition;
			this.updatePointData(1, 1, false);
			this.lines[0].SetPositions(this.linePoints);
			this.lines[0].transform.position = targetTiles[0].WorldPosition;
			this.setActiveBorders(1);
			this.setBorderColor(0, SelectedTiles.SelectionColor);
			// Default colour. The first action switch below may replace it, and actions that
			// switch does not list keep InteractableColor.
			Color color = SelectedTiles.InteractableColor;
			bool useCustomPosition = false;
			if (localPlayer.State == PlayerScript.PlayerState.Working)
			{
				if (localPlayer.WorkPerformed)
				{
					this.setActiveBorders(0);
					this.showPreview(false, false);
					this.CheckMoveTiles(0);
					return;
				}
				switch (localPlayer.WorkState.WorkType)
				{
				case WorkType.Move:
					if (localPlayer.WorkState.WorkTiles[0].Contents.IsBaseBuilding)
					{
						this.applyBuildingSettings(color, localPlayer.WorkState.WorkTiles[0].Contents.ShopItemDefinition as BaseBuildingDefinition);
					}
					else
					{
						this.setBorderColor(0, color);
					}
					this.CheckMoveTiles(1);
					break;
				case WorkType.MoveFence:
					this.applyFenceSettings(color);
					useCustomPosition = true;
					this.CheckMoveTiles(1);
					break;
				case WorkType.Recycle:
					if (!localPlayer.WorkState.WorkTiles[0].IsEmpty && localPlayer.WorkState.WorkTiles[0].Contents.IsBaseBuilding)
					{
						this.applyBuildingSettings(color, localPlayer.WorkState.WorkTiles[0].Contents as BaseBuildingTileContents);
					}
					else
					{
						this.setBorderColor(0, color);
					}
					this.CheckMoveTiles(1);
					break;
				default:
				{
					PlayerScript.WorkStateInfo workState = localPlayer.WorkState;
					if (workState.WorkItemDefinition != null && ShopItemTypeHelper.IsBuilding(workState.WorkItemDefinition.Category))
					{
						this.applyBuildingSettings(color, workState.WorkItemDefinition as BaseBuildingDefinition);
					}
					else if (workState.WorkItemDefinition != null && workState.WorkItemDefinition.Category == ShopItemType.Fence)
					{
						this.applyFenceSettings(color);
						useCustomPosition = true;
					}
					else if (!workState.WorkTiles[0].IsEmpty && workState.WorkTiles[0].Contents.IsBaseBuilding)
					{
						this.applyBuildingSettings(color, workState.WorkTiles[0].Contents as BaseBuildingTileContents);
					}
					else
					{
						this.applyMultipleTileSettings(workState.WorkType);
					}
					break;
				}
				}
			}
			else
			{
				// The first switch picks the colour and the second picks the shape, so the two
				// lists of cases differ on purpose.
				switch (localPlayer.AvailableAction)
				{
				case PlayerAvailableAction.FeedDenied:
				case PlayerAvailableAction.HarvestDenied:
				case PlayerAvailableAction.SellResourcesDenied:
				case PlayerAvailableAction.BuyResourcesDenied:
				case PlayerAvailableAction.RefuelDenied:
				case PlayerAvailableAction.ImproveWonderDenied:
				case PlayerAvailableAction.NoAction:
					color = SelectedTiles.SelectionColor;
					break;
				case PlayerAvailableAction.BuyShopItemDenied:
				case PlayerAvailableAction.MoveDenied:
					color = SelectedTiles.NotValidColor;
					break;
				case PlayerAvailableAction.BuyShopItem:
				case PlayerAvailableAction.Move:
					color = SelectedTiles.PlacingColor;
					break;
				}
				switch (localPlayer.AvailableAction)
				{
				case PlayerAvailableAction.SellResources:
				case PlayerAvailableAction.BuyResources:
				case PlayerAvailableAction.Refuel:
				case PlayerAvailableAction.ImproveWonder:
				case PlayerAvailableAction.BuyChunk:
				case PlayerAvailableAction.Teleport:
				case PlayerAvailableAction.TeleportDenied:
					if (localPlayer.CurrentTile.Contents != null)
					{
						this.applyBuildingSettings(color, localPlayer.CurrentTile.Contents as BaseBuildingTileContents);
					}
					break;
				case PlayerAvailableAction.SellResourcesDenied:
				case PlayerAvailableAction.BuyResourcesDenied:
				case PlayerAvailableAction.RefuelDenied:
				case PlayerAvailableAction.ImproveWonderDenied:
				case PlayerAvailableAction.BuyChunkDenied:
					// Denied building actions always use SelectionColor, whatever colour the first
					// switch chose.
					this.applyBuildingSettings(SelectedTiles.SelectionColor, localPlayer.CurrentTile.Contents as BaseBuildingTileContents);
					break;
				case PlayerAvailableAction.NoAction:
				case PlayerAvailableAction.Harvest:
				case PlayerAvailableAction.HarvestDenied:
				case PlayerAvailableAction.Fish:
				case PlayerAvailableAction.FishDenied:
				case PlayerAvailableAction.Interact:
				{
					if (localPlayer.CurrentTile.Contents != null)
					{
						FarmTileContentsType category = localPlayer.CurrentTile.Contents.Category;
						switch (category)
						{
						case FarmTileContentsType.Building:
						case FarmTileContentsType.House:
						case FarmTileContentsType.Decoration:
						case FarmTileContentsType.InternalBuilding:
							this.applyBuildingSettings(color, localPlayer.CurrentTile.Contents as BaseBuildingTileContents);
							break;
						case FarmTileContentsType.Crop:
						case FarmTileContentsType.Tree:
						case FarmTileContentsType.Animal:
						case FarmTileContentsType.Flower:
							this.applyMultipleTileSettings(WorkType.Harvest);
							break;
						default:
							this.setBorderColor(0, color);
							this.lines[0].transform.position = targetTiles[0].WorldPosition;
							break;
						}
					}
					else
					{
						this.setBorderColor(0, color);
						this.lines[0].transform.position = targetTiles[0].WorldPosition;
					}
					break;
				}
				case PlayerAvailableAction.Feed:
				case PlayerAvailableAction.FeedDenied:
					this.setBorderColor(0, color);
					break;
				case PlayerAvailableAction.BuyShopItem:
				case PlayerAvailableAction.BuyShopItemDenied:
				{
					if (localPlayer.SelectedShopItem == null)
					{
						break;
					}
					ShopItemType itemCategory = localPlayer.SelectedShopItem.Category;
					if (ShopItemTypeHelper.IsBuilding(itemCategory))
					{
						this.applyBuildingSettings(color, localPlayer.SelectedShopItem as BaseBuildingDefinition);
					}
					else
					{
						switch (itemCategory)
						{
						case ShopItemType.Fence:
						{
							this.applyFenceSettings(color);
							useCustomPosition = true;
							for (int j = 0; j < targetTiles.Count; j++)
							{
								this.lines[j].transform.position = targetTiles[j].WorldPosition;
							}
							break;
						}
						case ShopItemType.Crop:
							this.applyMultipleTileSettings(WorkType.Place);
							break;
						default:
							this.setBorderColor(0, color);
							this.lines[0].transform.position = targetTiles[0].WorldPosition;
							break;
						}
					}
					break;
				}
				case PlayerAvailableAction.Move:
				case PlayerAvailableAction.MoveDenied:
				{
					LocalPlayerScript.MoveItemData? nextMoveItem = localPlayer.GetNextMoveItem();
					int linesUsed = 1;
					if (nextMoveItem.HasValue)
					{
						switch (nextMoveItem.Value.itemType)
						{
						case LocalPlayerScript.MoveItemData.ItemType.Fence:
							if (nextMoveItem.Value.fence != null)
							{
								this.applyFenceSettings((localPlayer.AvailableAction == PlayerAvailableAction.Move) ? color : SelectedTiles.NotValidColor);
								useCustomPosition = true;
							}
							break;
						case LocalPlayerScript.MoveItemData.ItemType.FarmTile:
							if (nextMoveItem.Value.farmTile != null && ShopItemTypeHelper.IsBuilding(nextMoveItem.Value.farmTile.Contents.Category))
							{
								linesUsed = this.applyBuildingSettings((localPlayer.AvailableAction == PlayerAvailableAction.Move) ? color : SelectedTiles.NotValidColor, nextMoveItem.Value.farmTile.Contents.ShopItemDefinition as BaseBuildingDefinition);
							}
							else
							{
								this.setBorderColor(0, (localPlayer.AvailableAction == PlayerAvailableAction.Move) ? color : SelectedTiles.NotValidColor);
								this.lines[0].transform.position = targetTiles[0].WorldPosition;
							}
							break;
						}
					}
					this.CheckMoveTiles(linesUsed);
					break;
				}
				case PlayerAvailableAction.Plow:
					this.applyMultipleTileSettings(WorkType.Plow);
					break;
				case PlayerAvailableAction.Water:
					this.applyMultipleTileSettings(WorkType.Refill);
					break;
				case PlayerAvailableAction.Shop:
					if (localPlayer.CurrentTile != null && localPlayer.CurrentTile.Contents != null && ShopItemTypeHelper.IsBuilding(localPlayer.CurrentTile.Contents.Category))
					{
						this.applyBuildingSettings(SelectedTiles.SelectionColor, localPlayer.CurrentTile.Contents as BaseBuildingTileContents);
					}
					else
					{
						this.setBorderColor(0, SelectedTiles.SelectionColor);
					}
					break;
				}
			}
			// Shows previews over the placing or invalid lines; fence placement passes
			// useCustomPosition to use the border pose from applyFenceSettings.
			this.showPreview(false, useCustomPosition);
		}
	}

	/// <summary>
	/// Works like UpdateFarm, but with house tiles 1 unit wide and furniture or appliances in place
	/// of buildings, and it has no off-grid branch. Appliance placement can set forceDisable, which
	/// hides the preview while the outline stays.
	/// </summary>
	private void UpdateHouse()
	{
		LocalPlayerScript localPlayer = StageScript.Instance.LocalPlayer;
		HouseData houseData = localPlayer.House.HouseData;
		HouseTile houseTile;
		if (localPlayer.State == PlayerScript.PlayerState.Working)
		{
			// While working, the first work tile is the target; otherwise it is the tile the
			// player is on.
			houseTile = localPlayer.WorkState.HouseTiles[0];
		}
		else
		{
			houseTile = localPlayer.CurrentHouseTile;
		}
		if (localPlayer.CurrentHouseTile == null || houseTile == null || StageScript.Instance.PhotoMode || localPlayer.State == PlayerScript.PlayerState.Working || (this.expertMode && localPlayer.ControlState == LocalPlayerScript.ControlStates.Default))
		{
			this.setActiveBorders(0);
			this.showPreview(false, false);
			this.CheckMoveTiles(0);
		}
		else
		{
			this.lines[0].transform.rotation = Quaternion.AngleAxis(90f, Vector3.right);
			bool useCustomPosition = false;
			bool forceDisable = false;
			base.transform.position = localPlayer.CurrentHouseTile.WorldPosition;
			// The final argument selects house sizing: a 1-unit tile with the smaller inset and
			// lift.
			this.updatePointData(1, 1, true);
			this.lines[0].SetPositions(this.linePoints);
			this.lines[0].transform.position = houseTile.WorldPosition;
			this.setActiveBorders(1);
			this.setBorderColor(0, SelectedTiles.SelectionColor);
			Color color = SelectedTiles.InteractableColor;
			if (localPlayer.State == PlayerScript.PlayerState.Working)
			{
				if (localPlayer.WorkPerformed)
				{
					this.setActiveBorders(0);
					this.showPreview(false, false);
					this.CheckMoveTiles(0);
					return;
				}
				switch (localPlayer.WorkState.WorkType)
				{
				case WorkType.Move:
					this.applyHouseFurnitureSettings(color, localPlayer.WorkState.HouseTiles[0].ContentsAny.Definition);
					this.CheckMoveTiles(1);
					break;
				case WorkType.Recycle:
					if (!localPlayer.WorkState.HouseTiles[0].IsEmptyAny)
					{
						this.applyHouseBuildingSettings(color, localPlayer.WorkState.HouseTiles[0].ContentsAny);
					}
					else
					{
						this.setBorderColor(0, color);
					}
					this.CheckMoveTiles(1);
					break;
				default:
				{
					PlayerScript.WorkStateInfo workState = localPlayer.WorkState;
					if (workState.WorkHouseItemDefinition != null && ShopItemTypeHelper.IsFurniture(workState.WorkHouseItemDefinition.Category))
					{
						this.applyHouseFurnitureSettings(color, workState.WorkHouseItemDefinition as HouseFurnitureDefinition);
					}
					else if (!workState.HouseTiles[0].IsEmptyAny)
					{
						this.applyHouseBuildingSettings(color, workState.HouseTiles[0].ContentsAny);
					}
					break;
				}
				}
			}
			else
			{
				// Only NoAction and the buy or move actions change the colour here; every other
				// action keeps InteractableColor.
				switch (localPlayer.AvailableAction)
				{
				case PlayerAvailableAction.NoAction:
					color = SelectedTiles.SelectionColor;
					break;
				case PlayerAvailableAction.BuyShopItemDenied:
				case PlayerAvailableAction.MoveDenied:
					color = SelectedTiles.NotValidColor;
					break;
				case PlayerAvailableAction.BuyShopItem:
				case PlayerAvailableAction.Move:
					color = SelectedTiles.PlacingColor;
					break;
				}
				switch (localPlayer.AvailableAction)
				{
				// Every action not listed below outlines the furniture on the current tile when
				// there is one, otherwise just that tile.
				default:
					if (localPlayer.CurrentHouseTile.ContentsAny != null)
					{
						this.applyHouseBuildingSettings(color, localPlayer.CurrentHouseTile.ContentsAny);
					}
					else
					{
						this.setBorderColor(0, color);
						this.lines[0].transform.position = houseTile.WorldPosition;
					}
					break;
				case PlayerAvailableAction.BuyShopItem:
				case PlayerAvailableAction.BuyShopItemDenied:
					if (localPlayer.SelectedHouseShopItem == null)
					{
						break;
					}
					if (ShopItemTypeHelper.IsFurniture(localPlayer.SelectedHouseShopItem.Category))
					{
						this.applyHouseFurnitureSettings(color, localPlayer.SelectedHouseShopItem as HouseFurnitureDefinition);
					}
					else if (localPlayer.SelectedHouseShopItem.Category == HouseItemType.Appliance)
					{
						// A false result means there is no free surface slot, so the outline still
						// shows but the preview is forced hidden.
						forceDisable = !this.applyHouseApplianceSettings(color, localPlayer.SelectedHouseShopItem as HouseApplianceDefinition);
						useCustomPosition = true;
					}
					break;
				case PlayerAvailableAction.Move:
				case PlayerAvailableAction.MoveDenied:
				{
					LocalPlayerScript.MoveItemData? nextMoveItem = localPlayer.GetNextMoveItem();
					if (nextMoveItem.HasValue)
					{
						switch (nextMoveItem.Value.itemType)
						{
						case LocalPlayerScript.MoveItemData.ItemType.HouseTile:
							if (nextMoveItem.Value.houseTile != null)
							{
								this.applyHouseFurnitureSettings((localPlayer.AvailableAction == PlayerAvailableAction.Move) ? color : SelectedTiles.NotValidColor, nextMoveItem.Value.houseTile.ContentsAny.Definition);
							}
							break;
						case LocalPlayerScript.MoveItemData.ItemType.Appliance:
							if (nextMoveItem.Value.appliance != null)
							{
								forceDisable = !this.applyHouseApplianceSettings((localPlayer.AvailableAction == PlayerAvailableAction.Move) ? color : SelectedTiles.NotValidColor, nextMoveItem.Value.appliance.Definition);
								useCustomPosition = true;
							}
							break;
						}
					}
					this.CheckMoveTiles(1);
					break;
				}
				}
			}
			this.showPreview(forceDisable, useCustomPosition);
		}
	}

	private void CheckMoveTiles(int tilesUsedSoFar)
	{
		LocalPlayerScript localPlayer = StageScript.Instance.LocalPlayer;
		if (localPlayer.MoveItems.Count > 0)
		{
			for (int i = 0; i < Math.Min(SelectedTiles.MaxTiles - tilesUsedSoFar, localPlayer.MoveItems.Count); i++)
			{
				LocalPlayerScript.MoveItemData moveItemData = localPlayer.MoveItems[i];
				this.setBorderColor(i + tilesUsedSoFar, SelectedTiles.MovingColor);
				switch (moveItemData.itemType)
				{
				case LocalPlayerScript.MoveItemData.ItemType.FarmTile:
					if (!moveItemData.farmTile.IsEmpty && moveItemData.farmTile.Contents.IsBaseBuilding)
					{
						BaseBuildingTileContents baseBuildingTileContents = moveItemData.farmTile.Contents as BaseBuildingTileContents;
						// Carried buildings are outlined at their placed position and rotation, so
						// no anchor-to-centre offset is applied.
						this.setForBuilding(SelectedTiles.MovingColor, baseBuildingTileContents.BaseBuilding.Definition.Size, baseBuildingTileContents.BaseBuilding.WorldPosition, baseBuildingTileContents.BaseBuilding.Rotation, true, false, i + tilesUsedSoFar);
					}
					else
					{
						this.lines[i + tilesUsedSoFar].transform.position = moveItemData.farmTile.WorldPosition;
						this.lines[i + tilesUsedSoFar].transform.rotation = Quaternion.AngleAxis(90f, Vector3.right);
						this.updatePointData(1, 1, false);
						this.lines[i + tilesUsedSoFar].SetPositions(this.linePoints);
					}
					break;
				case LocalPlayerScript.MoveItemData.ItemType.Fence:
				{
					this.lines[i + tilesUsedSoFar].transform.position = moveItemData.fence.ModelWorldPosition;
					this.lines[i + tilesUsedSoFar].transform.rotation = Quaternion.AngleAxis(90f, Vector3.right);
					bool horizontal = moveItemData.fence.Orientation == FenceOrientation.Horizontal;
					// A horizontal fence becomes a 1x0 rectangle with half extents 0.9 by 0.2, a
					// strip one tile long; a vertical fence is the same strip turned 90 degrees.
					this.updatePointData(horizontal ? 1 : 0, horizontal ? 0 : 1, false);
					this.lines[i + tilesUsedSoFar].SetPositions(this.linePoints);
					break;
				}
				case LocalPlayerScript.MoveItemData.ItemType.HouseTile:
					if (!moveItemData.houseTile.IsEmptyAny)
					{
						this.setForBuilding(SelectedTiles.MovingColor, moveItemData.houseTile.ContentsAny.BaseFurniture.Definition.Size, moveItemData.houseTile.ContentsAny.BaseFurniture.WorldPosition, moveItemData.houseTile.ContentsAny.BaseFurniture.Rotation, true, true, i + tilesUsedSoFar);
					}
					else
					{
						this.lines[i + tilesUsedSoFar].transform.position = moveItemData.houseTile.WorldPosition;
						this.updatePointData(1, 1, true);
						this.lines[i + tilesUsedSoFar].SetPositions(this.linePoints);
					}
					break;
				case LocalPlayerScript.MoveItemData.ItemType.Appliance:
					this.setForBuilding(SelectedTiles.MovingColor, moveItemData.appliance.Decoration.Definition.Size, moveItemData.appliance.Decoration.WorldPosition, moveItemData.appliance.Decoration.Rotation, true, true, i + tilesUsedSoFar);
					break;
				}
			}
			// setForBuilding can lower the active count to its own index + 1 partway through the
			// loop, so the full count is restored here.
			this.setActiveBorders(Math.Min(SelectedTiles.MaxTiles, localPlayer.MoveItems.Count + tilesUsedSoFar));
		}
	}

	/// <summary>
	/// Draws one 1x1 outline per target tile, coloured by whether farmData.Work accepts that tile
	/// for the given work. For Place it must also pass CanPay against the running total of the
	/// selected item's price. Example, price 10: tile 0 is checked against 0, tile 1 against 10,
	/// tile 2 against 20. If tile 0 fails, only one line is shown. Later failures still show their
	/// lines, in the failing colour.
	/// </summary>
	private void applyMultipleTileSettings(WorkType work)
	{
		LocalPlayerScript localPlayer = StageScript.Instance.LocalPlayer;
		FarmData farmData = StageScript.Instance.FarmData;
		List<FarmTile> targetTiles;
		if (localPlayer.State == PlayerScript.PlayerState.Working)
		{
			targetTiles = localPlayer.WorkState.WorkTiles;
		}
		else
		{
			targetTiles = localPlayer.WorkableTiles;
		}
		FailedActionReason failedActionReason;
		int lineCount = targetTiles.Count;
		FarmMoney farmMoney = new FarmMoney();
		for (int j = 0; j < lineCount; j++)
		{
			// Affordability matters only for Place; for other work it counts as met.
			bool canAfford = work != WorkType.Place || farmData.CanPay(farmMoney, out failedActionReason);
			bool canWork = farmData.Work(localPlayer, false, targetTiles[j], work, out failedActionReason, localPlayer.SelectedShopItem, -1);
			if (canAfford && canWork)
			{
				this.setBorderColor(j, (work == WorkType.Place) ? SelectedTiles.PlacingColor : SelectedTiles.InteractableColor);
			}
			else
			{
				if (j <= 0)
				{
					lineCount = 1;
				}
				this.setBorderColor(j, (work == WorkType.Place) ? SelectedTiles.NotValidColor : SelectedTiles.SelectionColor);
			}
			if (localPlayer.SelectedShopItem != null)
			{
				farmMoney += StageScript.Instance.FarmData.GetPrice(localPlayer.SelectedShopItem);
			}
		}
		// Every line takes the same tile-sized rectangle, so the buffer is written once and then
		// copied to each line.
		this.updatePointData(1, 1, false);
		this.setActiveBorders(lineCount);
		for (int k = 0; k < lineCount; k++)
		{
			this.lines[k].SetPositions(this.linePoints);
			this.lines[k].transform.position = targetTiles[k].WorldPosition;
		}
	}

	private void showPreview(bool forceDisable = false, bool useCustomPosition = false)
	{
		if (this.lines[0].gameObject.activeSelf && this.previewMaterials.Count > 0)
		{
			Color c = new Color(0.2f, 1f, 1f);
			if (this.lines[0].startColor == SelectedTiles.NotValidColor)
			{
				c = new Color(1f, 0.2f, 0.2f);
			}
			foreach (Material previewMaterial in this.previewMaterials)
			{
				c.a = previewMaterial.GetColor(this.PreviewColorHash).a;
				previewMaterial.SetColor(this.PreviewColorHash, c);
				c *= 1.25f;
				c.a = previewMaterial.GetColor(this.PreviewRimColorHash).a;
				previewMaterial.SetColor(this.PreviewRimColorHash, c);
			}
		}
		for (int i = 0; i < this.shownTiles; i++)
		{
			if (this.previews.Length <= i)
			{
				break;
			}
			if (!(this.previews[i] == null))
			{
				if (this.lines[i].gameObject.activeSelf)
				{
					if (this.lines[i].startColor == SelectedTiles.PlacingColor || this.lines[i].startColor == SelectedTiles.NotValidColor)
					{
						if (!forceDisable)
						{
							if (!this.previews[i].activeSelf)
							{
								this.previews[i].SetActive(true);
							}
							if (useCustomPosition)
							{
								this.previews[i].transform.position = this.customPreviewPosition;
								this.previews[i].transform.rotation = this.customPreviewRotation;
							}
							else
							{
								this.previews[i].transform.position = this.lines[i].transform.position;
								// A line's rotation is yaw × base tilt, so multiplying by the
								// inverse tilt leaves just the yaw for the preview.
								this.previews[i].transform.rotation = this.lines[i].transform.rotation * Quaternion.Inverse(this.lineBaseRotation);
							}
							continue;
						}
					}
				}
				if (this.previews[i].activeSelf)
				{
					this.previews[i].SetActive(false);
				}
			}
		}
		for (int j = this.shownTiles; j < this.shownPreviews; j++)
		{
			if (this.previews.Length <= j)
			{
				break;
			}
			if (this.previews[j] != null && this.previews[j].activeSelf)
			{
				this.previews[j].SetActive(false);
			}
		}
		// Records this call's slot count so the next call knows which higher slots it may have to
		// hide.
		this.shownPreviews = this.shownTiles;
	}

	private void applyBuildingSettings(Color color, BaseBuildingTileContents bbtc)
	{
		if (bbtc != null && bbtc.BaseBuilding != null)
		{
			BuildingTileContents buildingTileContents = bbtc as BuildingTileContents;
			if (buildingTileContents != null && buildingTileContents.Building.Definition.Interaction == BuildingDefinition.BuildingInteractions.Farmhand)
			{
				this.setForBuilding(color, (bbtc.ShopItemDefinition as BaseBuildingDefinition).Size, bbtc.BaseBuilding.WorldPosition, bbtc.BaseBuilding.Rotation, true, false, 0);
				Int2 rangeSize = bbtc.BaseBuilding.Definition.Size + new Int2(12, 12);
				this.updatePointData(rangeSize.x, rangeSize.y, false);
				if (bbtc.BaseBuilding.WorldPosition.y > 0f)
				{
					// The range points are offset along local Z, the axis that maps to world
					// height, by the whole part of the building's height. Example: y = 3.7 adds 3.
					for (int i = 0; i < this.linePoints.Length; i++)
					{
						this.linePoints[i].z += Mathf.Floor(bbtc.BaseBuilding.WorldPosition.y);
					}
				}
				this.lines[1].transform.position = buildingTileContents.BaseBuilding.WorldPosition;
				this.lines[1].SetPositions(this.linePoints);
				this.setBorderColor(1, SelectedTiles.FarmhandRangeColor);
				this.setActiveBorders(2);
			}
			else
			{
				this.setForBuilding(color, (bbtc.ShopItemDefinition as BaseBuildingDefinition).Size, bbtc.BaseBuilding.WorldPosition, bbtc.BaseBuilding.Rotation, true, false, 0);
			}
		}
	}

	/// <summary>
	/// Works out the pose of a building that is about to be placed or is being worked on, then
	/// outlines it. Returns the number of lines used: 2 when a farmhand range is drawn, otherwise
	/// 1. The range is drawn only in the branch where the player is not working.
	/// </summary>
	private int applyBuildingSettings(Color color, BaseBuildingDefinition def)
	{
		bool isAlreadyPlaced = false;
		int rotation = StageScript.Instance.LocalPlayer.PlacementRotation;
		Vector3 worldPos = Vector3.zero;
		if (StageScript.Instance.LocalPlayer.State == PlayerScript.PlayerState.Working)
		{
			PlayerScript.WorkStateInfo workState = StageScript.Instance.LocalPlayer.WorkState;
			FarmTile farmTile = workState.WorkTiles[0];
			// Place and Move take the rotation chosen for the work; a building already on the
			// first work tile then overrides it.
			if (workState.WorkType == WorkType.Place || workState.WorkType == WorkType.Move)
			{
				rotation = workState.WorkRotation;
			}
			if (workState.WorkType == WorkType.Recycle)
			{
				BaseBuilding baseBuilding = (farmTile.Contents as BaseBuildingTileContents).BaseBuilding;
				rotation = baseBuilding.Rotation;
				worldPos = baseBuilding.WorldPosition;
				isAlreadyPlaced = true;
			}
			else
			{
				if (farmTile.Contents is BaseBuildingTileContents)
				{
					rotation = (farmTile.Contents as BaseBuildingTileContents).BaseBuilding.Rotation;
				}
				if (workState.WorkType == WorkType.Move)
				{
					// For Move, the second work tile holds the destination.
					worldPos = workState.WorkTiles[1].WorldPosition;
				}
				else
				{
					worldPos = farmTile.WorldPosition;
				}
			}
		}
		else
		{
			// The placement tile may not exist in the farm data; the fallback computes its
			// position at the current tile's floor height, or at 0 when the player has no current
			// tile.
			FarmTileId buildingPlacementTile = StageScript.Instance.FarmData.GetBuildingPlacementTile(def, StageScript.Instance.LocalPlayer.transform.position, rotation);
			FarmTile tile = StageScript.Instance.FarmData.GetTile(buildingPlacementTile);
			if (tile != null)
			{
				worldPos = tile.WorldPosition;
			}
			else
			{
				float floorHeight = 0f;
				if (StageScript.Instance.LocalPlayer.CurrentTile != null)
				{
					floorHeight = StageScript.Instance.LocalPlayer.CurrentTile.FloorHeight;
				}
				worldPos = GameGlobals.GetTilePosition(buildingPlacementTile, floorHeight);
			}
			BuildingDefinition buildingDefinition = def as BuildingDefinition;
			if (buildingDefinition != null && buildingDefinition.Interaction == BuildingDefinition.BuildingInteractions.Farmhand)
			{
				this.setForBuilding(color, def.Size, worldPos, rotation, isAlreadyPlaced, false, 0);
				Int2 rangeSize = buildingDefinition.Size + new Int2(12, 12);
				this.updatePointData(rangeSize.x, rangeSize.y, false);
				if (worldPos.y > 0f)
				{
					for (int i = 0; i < this.linePoints.Length; i++)
					{
						this.linePoints[i].z += Mathf.Floor(worldPos.y);
					}
				}
				this.lines[1].transform.position = worldPos;
				this.lines[1].SetPositions(this.linePoints);
				this.setBorderColor(1, SelectedTiles.FarmhandRangeColor);
				this.setActiveBorders(2);
				return 2;
			}
		}
		this.setForBuilding(color, def.Size, worldPos, rotation, isAlreadyPlaced, false, 0);
		return 1;
	}

	/// <summary>
	/// Sizes the rectangle from the footprint in tiles and activates lines up to lineIndex, which
	/// can deactivate higher lines. A placed building's position is already its centre. Otherwise
	/// worldPos is the anchor tile, and the centre lies half the rotated footprint minus one tile
	/// away, with the sign flipped for some rotations. Example, 3x2 farm building at rotation 1:
	/// the footprint becomes 2x3 with flipX set, so the offset is (-1, 0, 2). The yaw of -rotation
	/// × 90 degrees applies in both cases.
	/// </summary>
	private void setForBuilding(Color color, Int2 size, Vector3 worldPos, int rotation, bool isAlreadyPlaced = false, bool forHouse = false, int lineIndex = 0)
	{
		float tileUnit = (!forHouse) ? 2f : 1f;
		this.updatePointData(size.x, size.y, forHouse);
		this.lines[lineIndex].SetPositions(this.linePoints);
		this.setActiveBorders(lineIndex + 1);
		if (isAlreadyPlaced)
		{
			this.lines[lineIndex].transform.position = worldPos;
		}
		else
		{
			int rotatedSizeX = ((rotation % 2 != 0) ? size.y : size.x);
			int rotatedSizeY = ((rotation % 2 != 0) ? size.x : size.y);
			bool flipX = rotation == 1 || rotation == 2;
			bool flipY = rotation == 2 || rotation == 3;
			Vector2 centreOffset = new Vector2((float)(rotatedSizeX - 1) * 0.5f * tileUnit * (float)((!flipX) ? 1 : -1), (float)(rotatedSizeY - 1) * 0.5f * tileUnit * (float)((!flipY) ? 1 : -1));
			this.lines[lineIndex].transform.position = worldPos + new Vector3(centreOffset.x, 0f, centreOffset.y);
		}
		this.lines[lineIndex].transform.rotation = Quaternion.AngleAxis((float)(-rotation * 90), Vector3.up) * this.lineBaseRotation;
		this.setBorderColor(lineIndex, color);
	}

	private void applyHouseBuildingSettings(Color color, HouseTileContents btc)
	{
		if (btc != null && btc.BaseFurniture != null)
		{
			this.setForBuilding(color, btc.Definition.Size, btc.BaseFurniture.WorldPosition, btc.BaseFurniture.Rotation, true, true, 0);
		}
	}

	/// <summary>
	/// Mirrors the farm placement logic with house data. When not working, it asks the house data
	/// for the tile from the player's house placement position, and falls back to the position of
	/// the player's current house tile id.
	/// </summary>
	private void applyHouseFurnitureSettings(Color color, HouseFurnitureDefinition def)
	{
		bool isAlreadyPlaced = false;
		int rotation = StageScript.Instance.LocalPlayer.PlacementRotation;
		Vector3 worldPos = Vector3.zero;
		if (StageScript.Instance.LocalPlayer.State == PlayerScript.PlayerState.Working)
		{
			PlayerScript.WorkStateInfo workState = StageScript.Instance.LocalPlayer.WorkState;
			HouseTile localFacingHouseTile = workState.HouseTiles[0];
			if (workState.WorkType == WorkType.Place || workState.WorkType == WorkType.Move)
			{
				rotation = workState.WorkRotation;
			}
			if (workState.WorkType == WorkType.Recycle)
			{
				BaseFurniture baseFurniture = localFacingHouseTile.ContentsAny.BaseFurniture;
				rotation = baseFurniture.Rotation;
				worldPos = baseFurniture.WorldPosition;
				isAlreadyPlaced = true;
			}
			else
			{
				if (localFacingHouseTile.ContentsAny != null)
				{
					rotation = localFacingHouseTile.ContentsAny.BaseFurniture.Rotation;
				}
				if (workState.WorkType == WorkType.Move)
				{
					worldPos = workState.HouseTiles[1].WorldPosition;
				}
				else
				{
					worldPos = localFacingHouseTile.WorldPosition;
				}
			}
		}
		else
		{
			Int2 furniturePlacementTile = StageScript.Instance.LocalPlayer.House.HouseData.GetFurniturePlacementTile(def, StageScript.Instance.LocalPlayer.HousePlacementPosition, rotation);
			HouseTile tile = StageScript.Instance.LocalPlayer.House.HouseData.GetTile(furniturePlacementTile);
			if (tile != null)
			{
				worldPos = tile.WorldPosition;
			}
			else
			{
				worldPos = GameGlobals.House_GetTilePosition(StageScript.Instance.LocalPlayer.CurrentHouseTileId);
			}
		}
		this.setForBuilding(color, def.Size, worldPos, rotation, isAlreadyPlaced, true, 0);
	}

	/// <summary>
	/// Returns true only when the current tile holds a surface decoration with a free appliance
	/// slot. The preview pose is then set to the free slot closest to the player. In every other
	/// case it returns false, which callers turn into a hidden preview. An empty tile still gets a
	/// plain single-tile outline.
	/// </summary>
	private bool applyHouseApplianceSettings(Color color, HouseApplianceDefinition def)
	{
		HouseTile currentHouseTile = StageScript.Instance.LocalPlayer.CurrentHouseTile;
		if (currentHouseTile != null && !currentHouseTile.IsEmptyAny)
		{
			this.applyHouseBuildingSettings(color, currentHouseTile.ContentsAny);
			if (currentHouseTile.ContentsAny.BaseFurniture.Definition.Category == HouseItemType.Decoration)
			{
				HouseDecoration houseDecoration = currentHouseTile.ContentsAny.BaseFurniture as HouseDecoration;
				if (houseDecoration.Definition.IsSurface && houseDecoration.HasFreeApplianceSlots)
				{
					int closestFreeApplianceSlot = houseDecoration.GetClosestFreeApplianceSlot(StageScript.Instance.LocalPlayer.transform.position);
					this.customPreviewPosition = houseDecoration.GetApplianceWorldPosition(closestFreeApplianceSlot);
					this.customPreviewRotation = houseDecoration.GetApplianceWorldRotation(def, closestFreeApplianceSlot, StageScript.Instance.LocalPlayer.AppliancePlacementRotation);
					return true;
				}
			}
		}
		else
		{
			this.setBorderColor(0, color);
		}
		return false;
	}

	private void applyFenceSettings(Color color)
	{
		LocalPlayerScript localPlayer = StageScript.Instance.LocalPlayer;
		Border border = Border.Top;
		bool flip = false;
		if (StageScript.Instance.LocalPlayer.State == PlayerScript.PlayerState.Working)
		{
			if (StageScript.Instance.LocalPlayer.WorkState.WorkTiles.Count > 0)
			{
				if (StageScript.Instance.LocalPlayer.WorkState.WorkType == WorkType.Move)
				{
					Border fromBorder;
					BorderHelper.DecodeBorder_Move(StageScript.Instance.LocalPlayer.WorkState.WorkRotation, out fromBorder, out border, out flip);
				}
				else
				{
					border = BorderHelper.DecodeBorderFlip(StageScript.Instance.LocalPlayer.WorkState.WorkRotation, out flip);
				}
			}
		}
		else
		{
			FarmTileId posToBorder = StageScript.Instance.FarmData.GetPosToBorder(localPlayer.transform.position, localPlayer.OrientationRotation, out border);
			flip = localPlayer.PlacementFenceFlip;
		}
		Vector3 flipOffset = Vector3.zero;
		if (flip)
		{
			flipOffset = GameMath._X0Y(BorderHelper.GetBorderOffset(border) * 2f);
		}
		this.customPreviewPosition = this.lines[0].transform.position + flipOffset;
		if (flip)
		{
			this.customPreviewRotation = Quaternion.AngleAxis((float)((int)border * 90), Vector3.up);
		}
		else
		{
			this.customPreviewRotation = Quaternion.AngleAxis((float)((int)border * 90 + 180), Vector3.up);
		}
		this.setBorderColor(0, color);
	}

	/// <summary>
	/// Outline colours also serve as state: setBorderColor and showPreview compare exact values
	/// against these statics.
	/// </summary>
	private static Color SelectionColor = new Color(0.5f, 0.5f, 0.5f, 1f);
	private static Color InteractableColor = new Color(1f, 0.5f, 0f, 1f);
	private static Color PlacingColor = new Color(0f, 1f, 1f, 1f);
	private static Color NotValidColor = new Color(1f, 0f, 0f, 1f);
	private static Color MovingColor = new Color(1f, 0.12f, 0f, 1f);
	private static Color FarmhandRangeColor = new Color(0.85f, 0.85f, 0.2f, 1f);

	/// <summary>
	/// Pool of MaxTiles outlines created in Awake; an index is in use while it is below shownTiles.
	/// </summary>
	private LineRenderer[] lines;
	/// <summary>
	/// Public so they can be assigned on the component; initLines gives BorderMaterial to every
	/// line, so it must be set before Awake.
	/// </summary>
	public Material BorderMaterial;
	public Material BorderMoveMaterial;
	public Material BorderWorkerMaterial;
	/// <summary>
	/// Template copied once for every distinct source material of a preview.
	/// </summary>
	public Material PreviewMaterial;
	private const int StandardLayer = 0;
	private const int FarmhandLayer = 15;
	/// <summary>
	/// Definition whose preview objects currently exist; null when there is no preview.
	/// </summary>
	private ShopItemDefinition previewDef;
	/// <summary>
	/// Slot 0 holds the base preview, and for crops and trees the other slots hold clones; slots
	/// fill contiguously from 0.
	/// </summary>
	private GameObject[] previews;
	private List<Material> previewMaterials;
	private bool expertMode;
	private const int MaxTiles = 50;
	/// <summary>
	/// Slot count for previews; showPreview stops at this size even when more lines are shown.
	/// </summary>
	private const int MaxPreviews = 9;
	private const float LineWidth = 0.12f;
	/// <summary>
	/// Height the farm outline is raised above the ground; the house uses the smaller value below.
	/// </summary>
	private const float LineOffsetY = 0.102f;
	private const float LineOffsetY_House = 0.03f;
	/// <summary>
	/// Distance each outline edge is pulled in from the tile edge; twice this is also the minimum
	/// half extent.
	/// </summary>
	private const float LineInset = 0.1f;
	private const float LineInset_House = 0.05f;
	/// <summary>
	/// Cached shader ids for the preview colour and rim colour, set in Awake.
	/// </summary>
	private int PreviewColorHash;
	private int PreviewRimColorHash;
	/// <summary>
	/// Number of active lines counted from index 0; setActiveBorders stays correct only while this
	/// matches the lines' real state.
	/// </summary>
	private int shownTiles;
	/// <summary>
	/// Slot count showPreview handled on its last call, kept so slots beyond a new, smaller count
	/// get hidden.
	/// </summary>
	private int shownPreviews;
}
