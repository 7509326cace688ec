/*
 * Shows floating status icons above farm or house tiles near the local player. Awake builds a
 * fixed pool of sprite renderers, one for each tile offset inside a circle around the player. Each
 * Update turns every offset into a tile around the player's current farm tile or house tile. It
 * then calls setTileIcon or setHouseTileIcon, which picks a sprite, places the icon and reports
 * whether to show it. Update then shrinks icons near the edge of the circle and lifts those close
 * to the player. Start reads the stage's farm data and the icon-size setting, so Update relies on
 * it having run.
 */
using Config;
using Logic;
using Logic.Farm;
using Logic.Farm.Buildings;
using Logic.Farm.Contents;
using Logic.Farm.House;
using Logic.Farm.House.Contents;
using Logic.Farm.House.Furniture;
using Lorrevia.Utils;
using System.Collections.Generic;
using UnityEngine;
using HarvestToolState = Logic.Farm.House.Furniture.HouseTool.ToolStates;

public class FarmTileIconDisplayer : MonoBehaviour
{
  /// <summary>
  /// Sprites assigned in the inspector. One sprite serves several states: CropHarvestSprite marks
  /// ripe crops, trees, flowers and periodic-harvest buildings, and BuildingReadySprite marks
  /// buildings, houses and ready tools.
  /// </summary>
  public Sprite CropHarvestSprite;
  public Sprite NeedsWaterSprite;
  public Sprite CropWitheredSprite;
  public Sprite BuildingReadySprite;
  public Sprite PondHarvestSprite;

  public Sprite AnimalHarvestSprite;
  public Sprite AnimalFeedSprite;
  public Sprite AdvanceJobSprite;
  public Sprite JobNeedsResourcesSprite;

  /// <summary>
  /// Radius in tiles of the circle of offsets kept in the pool. Update also uses it to work out the
  /// distance at which icons start to shrink.
  /// </summary>
  private const int radius = 8;
  /// <summary>
  /// Heights in world units added to a tile's or building's position, so the icon floats above the
  /// model.
  /// </summary>
  private const float defaultIconHeight = 1f;
  private const float pondIconHeight = 0.3f;
  private const float treeIconHeight = 1.5f;
  private const float buildingIconHeight = 1.4f;
  private const float houseIconHeight = 2f;
  private float closeIconScale = 1f;

  /// <summary>
  /// Child camera found in Start. Update switches it on and off to show or hide all icons at once.
  /// </summary>
  private Camera tileIconCam;
  private List<TileIcon> tileIcons;

  private FarmData farmData;
  /// <summary>
  /// Cached icon-size setting. OnSettingsChanged refreshes it, Update checks Disabled and
  /// EnabledSmall.
  /// </summary>
  private GameConfigSection.IconSize iconSize;

  /// <summary>
  /// Creates one pooled icon as a child of this object. It gets the TileIcon material from
  /// Resources and this object's layer.
  /// </summary>
  private SpriteRenderer createIcon()
  {
    GameObject go = new GameObject("TileIcon");
    go.transform.SetParent( this.transform );
    SpriteRenderer r = go.AddComponent<SpriteRenderer>();
    r.sharedMaterial = Resources.Load<Material>( "TileIcon" );
    go.layer = this.gameObject.layer;
    return r;
  }

  private void Start()
  {
    tileIconCam = GetComponentInChildren<Camera>();
    if (tileIconCam != null)
    {
      // The icon camera is moved under the main camera, so it follows the view and draws icons
      // from the same viewpoint.
      tileIconCam.transform.parent = Camera.main.transform;
      SceneUtils.Reset( tileIconCam.transform );
    }

    iconSize = GameConfig.GameConfigSection.Show3DIcons;

    farmData = StageScript.Instance.FarmData;
  }

  private void Awake()
  {
    tileIcons = new List<TileIcon>();

    // Keeps every integer offset within radius of the origin. For example (8, 0) is kept, but (6,
    // 6), about 8.49 away, is skipped. The pool is built once here and reused every frame.
    for (int y = -radius; y <= radius; ++y)
    {
      for (int x = -radius; x <= radius; ++x)
      {
        float dist = Mathf.Sqrt( x * x + y * y );

        if (dist > radius)
          continue;

        int tileIconCount = tileIcons.Count;
        TileIcon icon = new TileIcon();
        icon.offset = new Int2( x, y );
        icon.renderer = createIcon();
        icon.transform = icon.renderer.transform;
        tileIcons.Add( icon );
      }
    }
  }

  private void OnSettingsChanged()
  {
    // Called when settings change, so a new icon size takes effect on the next Update.
    this.iconSize = GameConfig.GameConfigSection.Show3DIcons;
  }

  private void Update()
  {
    // Runs once per frame. It hides everything when icons are disabled and returns early while the
    // player has no chunk or house to look tiles up in.
    LocalPlayerScript player = StageScript.Instance.LocalPlayer;
    if (player == null || tileIconCam == null)
      return;

    // disable
    if (iconSize == GameConfigSection.IconSize.Disabled)
    {
      tileIconCam.enabled = false;
      return;
    }

    // The icon camera draws unless the player is busy with something other than chat.
    tileIconCam.enabled = !(player.IsBusy && player.BusyState != LocalPlayerScript.BusyStates.Chat);

    closeIconScale = Mathf.Lerp( closeIconScale, player.State == PlayerScript.PlayerState.Working ? 0 : 1, Time.deltaTime * 12f );

    bool isInhouse = player.IsInHouse;
    if (!isInhouse && player.CurrentChunk == null)
      return;

    if (isInhouse && player.House == null)
      return;

    int tileIconCount = tileIcons.Count;
    var fadeDist = 2f;
    // Icons start shrinking fadeDist before the edge of the circle. startFadeDist is 8*1-2 = 6
    // inside a house and 8*2-2 = 14 outdoors.
    var startFadeDist = radius * (player.IsInHouse ? 1 : 2) - fadeDist;
    Quaternion cameraRotation = Camera.main.transform.rotation;
    Vector3 playerPos = player.transform.position;

    // The small setting halves every icon, both at full size and while fading.
    float scaleF = iconSize == GameConfigSection.IconSize.EnabledSmall ? 0.5f : 1f;
    var initScale = new Vector3( scaleF, scaleF, scaleF );

    for (int i = 0; i < tileIconCount; ++i)
    {
      TileIcon icon = tileIcons[ i ];

      bool hasContent;

      if (isInhouse)
      {
        Int2 tile = player.CurrentHouseTileId + icon.offset;
        hasContent = setHouseTileIcon( tile, icon, cameraRotation );
      }
      else
      {
        FarmTileId tile = player.CurrentTileId + icon.offset;
        hasContent = setTileIcon( tile, icon, cameraRotation );
      }

      // Each renderer's visibility is set from the setter's result. Hidden icons keep their old
      // sprite and position.
      icon.renderer.enabled = hasContent;

      if (hasContent)
      {
        Vector2 iconPos = icon.transform.position._XZ();
        Vector2 playerPos2 = playerPos._XZ();
        // Distance is measured on the ground plane (XZ), from the position the setter just wrote
        // to the player.
        float dist = (iconPos - playerPos2).magnitude;

        if (dist > startFadeDist)
        {
          // Outdoors at distance 15, scaleT = 1 - (15-14)/2 = 0.5, squared to 0.25, then times
          // scaleF. At distance 16 or more the icon has zero scale.
          float scaleT = dist - startFadeDist;
          scaleT = 1f - Mathf.Clamp01( scaleT / fadeDist );
          scaleT *= scaleT;
          scaleT *= scaleF;

          icon.transform.localScale = new Vector3( scaleT, scaleT, scaleT );
        }
        else
        {
          icon.transform.localScale = initScale;
        }

        if (dist < fadeDist)
        {
          // Within fadeDist the icon rises by up to 0.5. At distance 1, 1 - 1/2 = 0.5, smoothstep
          // gives 0.5, so it rises 0.25.
          float iconHeightT = 1f - Mathf.Clamp01( dist / fadeDist );
          iconHeightT = Mathf.SmoothStep( 0f, 1f, iconHeightT );

          // The lift is added after the setter has reset the position. Because of that it does not
          // build up over frames: next frame the position differs from worldPos and is written
          // again.
          icon.transform.position += new Vector3( 0f, iconHeightT * 0.5f, 0f );
        }
      }
    }
  }

  /// <summary>
  /// Picks the sprite and position for one farm tile and returns false to hide it. A missing tile,
  /// empty contents, a locked chunk or any state without a matching icon all hide it.
  /// </summary>
  private bool setTileIcon(FarmTileId tile, TileIcon icon, Quaternion cameraRotation)
  {
    FarmTile farmTile = farmData.GetTile( tile );
    if (farmTile == null)
      return false;

    FarmTileContents contents = farmTile.Contents;
    if (contents == null)
      return false;

    if (!farmTile.Chunk.IsUnlocked)
      return false;

    float iconHeight = defaultIconHeight;
    Vector3 worldPos = farmTile.WorldPosition;

    switch (contents.Category)
    {
    case FarmTileContentsType.Animal:
    {
      AnimalFieldContents content = contents as AnimalFieldContents;

      // Ripe animals show the harvest icon. Growing animals show the feed icon only on the field's
      // main tile, and only when its food is empty.
      switch (content.State)
      {
      case AnimalFieldContents.AnimalState.ReadyToHarvest:
        icon.renderer.sprite = AnimalHarvestSprite;
        break;

      case AnimalFieldContents.AnimalState.Growing:
        if (content.IsMainTile &&
          content.Field.FoodEmpty)
        {
          icon.renderer.sprite = AnimalFeedSprite;
        }
        else
        {
          return false;
        }
        break;
      }
      break;
    }

    case FarmTileContentsType.Building:
    {
      iconHeight = FarmTileIconDisplayer.buildingIconHeight;
      BuildingTileContents content = contents as BuildingTileContents;

      // Buildings span several tiles but show one icon, on their TopLeftTile, placed at the
      // building's own world position.
      if (content.Building.TopLeftTile != tile)
        return false;

      worldPos = content.Building.WorldPosition;

      FailedActionReason error;
      // A building shows an icon only when the local player can interact with it and it allows the
      // icon. Interactions not listed below hide it.
      if (content.Building.CanInteract( StageScript.Instance.LocalPlayer, out error ) &&
        content.Building.ShowInteractTileIcon)
      {
        switch(content.Building.Definition.Interaction)
        {
        case BuildingDefinition.BuildingInteractions.PeriodicHarvest:
          icon.renderer.sprite = CropHarvestSprite;
          break;

        case BuildingDefinition.BuildingInteractions.SellResources:
        case BuildingDefinition.BuildingInteractions.PurchaseResources:
        case BuildingDefinition.BuildingInteractions.RefillFuel:
        case BuildingDefinition.BuildingInteractions.ExchangeResources:
        case BuildingDefinition.BuildingInteractions.Feeder:
        case BuildingDefinition.BuildingInteractions.ExchangeCurrency:
        case BuildingDefinition.BuildingInteractions.Farmhand:
          icon.renderer.sprite = BuildingReadySprite;
          break;
        default:
          return false;
        }
      }
      else
      {
        return false;
      }
      break;
    }

    case FarmTileContentsType.House:
    {
      iconHeight = FarmTileIconDisplayer.buildingIconHeight;
      HouseBuildingTileContents content = contents as HouseBuildingTileContents;

      if (content.House.TopLeftTile != tile)
        return false;

      worldPos = content.House.WorldPosition;

      var house = content.House;
      // A finished house shows an icon for the first Tools furniture that needs interaction and
      // that the player can interact with. The icon is the ready sprite if that tool can be
      // harvested, otherwise the advance-job sprite, at houseIconHeight.
      if (house.State == HouseBuilding.HouseConstructionState.Complete)
      {
        bool showHouseIcon = false;
        foreach (BaseFurniture furn in house.HouseData.Furniture)
        {
          if (furn.Definition.Category != HouseItemType.Tools)
            continue;

          HouseTool tool = furn as HouseTool;

          if (tool.State != HarvestToolState.NeedsInteraction)
            continue;

          FailedActionReason error;
          if (tool.CanInteract( StageScript.Instance.LocalPlayer, out error ))
          {
            if (tool.IsReadyToHarvest)
            {
              icon.renderer.sprite = BuildingReadySprite;
            }
            else
            {
              icon.renderer.sprite = AdvanceJobSprite;
            }

            iconHeight = houseIconHeight;
            showHouseIcon = true;
            break;
          }
        }

        if (showHouseIcon == false)
          return false;
      }
      else
      {
        // A house not yet complete shows the ready sprite whenever the player can interact with
        // it.
        FailedActionReason error;
        if (content.House.CanInteract( StageScript.Instance.LocalPlayer, out error ))
        {
          icon.renderer.sprite = BuildingReadySprite;
        }
        else
        {
          return false;
        }
      }
      break;
    }

    case FarmTileContentsType.Crop:
    {
      FarmCrop content = contents as FarmCrop;

      switch (content.State)
      {
      case FarmCrop.PlantState.ReadyToHarvest:
        icon.renderer.sprite = CropHarvestSprite;
        break;
      case FarmCrop.PlantState.Growing:
        // A growing crop needs water below 0.1 when it is neither raining nor snowing, or at most
        // 0.01 in any weather. For example 0.05 in rain shows nothing, while 0.005 in rain shows
        // the icon.
        if ((content.WaterProgress < 0.1f &&
          farmData.CurrentWeather != WeatherEffects.Rain &&
          farmData.CurrentWeather != WeatherEffects.Snow) ||
          content.WaterProgress <= 0.01f)
        {
          // Irrigated tiles never show the watering icon.
          if (!content.Tile.Irrigated)
          {
            icon.renderer.sprite = NeedsWaterSprite;
          }
          else
          {
            return false;
          }
        }
        else
        {
          return false;
        }
        break;

      default:
        return false;
      }
      break;
    }

    case FarmTileContentsType.Pond:
    {
      // Ponds use a low icon height. A ready pond shows the harvest icon and a waiting pond hides
      // it.
      iconHeight = FarmTileIconDisplayer.pondIconHeight;
      PondContents content = contents as PondContents;

      switch (content.Pond.State)
      {
      case Pond.PondState.ReadyToHarvest:
        icon.renderer.sprite = PondHarvestSprite;
        break;
      case Pond.PondState.Waiting:
        return false;
      }
      break;
    }

    case FarmTileContentsType.Tree:
    {
      FarmTree content = contents as FarmTree;
      // Trees show an icon only when ripe, placed at treeIconHeight.
      iconHeight = FarmTileIconDisplayer.treeIconHeight;

      switch(content.State)
      {
      case FarmTree.TreeState.ReadyToHarvest:
        icon.renderer.sprite = CropHarvestSprite;
        break;

      default:
        return false;
      }
      break;
    }

    case FarmTileContentsType.Flower:
    {
      FarmFlower content = contents as FarmFlower;

      // Flowers follow the same pattern as crops with their own water thresholds. Unlike crops,
      // irrigation is not checked.
      switch (content.State)
      {
      case FarmFlower.FlowerState.ReadyToHarvest:
        icon.renderer.sprite = CropHarvestSprite;
        break;
      case FarmFlower.FlowerState.Growing:
        if ((content.WaterProgress < pondIconHeight &&
          farmData.CurrentWeather != WeatherEffects.Rain &&
          farmData.CurrentWeather != WeatherEffects.Snow) ||
          content.WaterProgress <= 0.1f)
        {
          icon.renderer.sprite = NeedsWaterSprite;
        }
        else
        {
          return false;
        }
        break;

      default:
        return false;
      }
      break;
    }

    default:
      return false;
    }

    worldPos.y += iconHeight;

    // Position and rotation are written only when they differ from the current values. Copying the
    // main camera's rotation makes the sprite face the view.
    if (icon.transform.position != worldPos)
      icon.transform.position = worldPos;

    if (icon.transform.rotation != cameraRotation)
      icon.transform.rotation = cameraRotation;

    return true;
  }

  /// <summary>
  /// House counterpart of setTileIcon. It reads tiles from the local player's house and handles
  /// only tool contents.
  /// </summary>
  private bool setHouseTileIcon(Int2 tile, TileIcon icon, Quaternion cameraRotation)
  {
    HouseTile houseTile = StageScript.Instance.LocalPlayer.House.HouseData.GetTile( tile );
    if (houseTile == null)
      return false;

    // Only the ContentsMid layer of a house tile is read.
    HouseTileContents contents = houseTile.ContentsMid;
    if (contents == null)
      return false;

    float iconHeight = defaultIconHeight;
    Vector3 worldPos = houseTile.WorldPosition;

    switch(contents.Category)
    {
    case HouseTileContentsType.Tool:
    {
      HouseToolTileContents content = contents as HouseToolTileContents;

      // Multi-tile tools show one icon, on their TopLeftTile, placed at the tool's own world
      // position.
      if (content.Tool.TopLeftTile != tile)
        return false;

      worldPos = content.Tool.WorldPosition;

      switch (content.Tool.State)
      {
      case HarvestToolState.NeedsInteraction:
        FailedActionReason error;
        if (content.Tool.CanInteract( StageScript.Instance.LocalPlayer, out error ))
        {
          if (content.Tool.IsReadyToHarvest)
          {
            icon.renderer.sprite = BuildingReadySprite;
          }
          else
          {
            icon.renderer.sprite = AdvanceJobSprite;
          }
        }
        else if (error == FailedActionReason.NotEnoughResources)
        {
          icon.renderer.sprite = JobNeedsResourcesSprite;
        }
        else
        {
          return false;
        }
        break;

      case HarvestToolState.Idle:
        return false;

      default:
        return false;
      }
      break;
    }

    default:
      return false;
    }

    worldPos.y += iconHeight;

    if (icon.transform.position != worldPos)
      icon.transform.position = worldPos;

    if (icon.transform.rotation != cameraRotation)
      icon.transform.rotation = cameraRotation;

    return true;
  }

  /// <summary>
  /// A pooled icon: its offset from the player's tile, its renderer and that renderer's cached
  /// transform.
  /// </summary>
  private class TileIcon
  {
    public Int2 offset;
    public SpriteRenderer renderer;
    public Transform transform;
  }
}
