/*
 * Runs the house shop panel, whose base class calls back into it to list, sort, label, preview and
 * buy items. The Walls, Floors and Doors categories list room materials. Every other category
 * lists house items from ShopManager. Picking a material opens a confirm dialog that applies it to
 * the room the local player stands in, while house items go through the base selection flow. The
 * panel object, the sort choice per category, and the last category and item are static, so one
 * panel is reused and reopens where it was left. Previews build a 3D model in the preview panel,
 * framed by item type and backed by the current room's floor and walls.
 */
using Lorrevia.Utils;

using System.Collections.Generic;
using System.Text;
using Logic.Farm.Actions;

using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Logic.Events;
using Logic.Farm.House;

public class HouseShopHud : BaseShopHud
{
	/// <summary>
	/// The single panel object: Push creates it through PanelManager on the first call and reuses
	/// it on later calls.
	/// </summary>
	private static GameObject instance;
	
	/// <summary>
	/// One remembered sort per category index, sized to match CategoryCount. Each entry holds the
	/// enum's zero value until SetSortMethod writes it.
	/// </summary>
	private static SortBy[] sortMethods = new SortBy[9];
	
	/// <summary>
	/// Only house items are stored here, because SetCurrentItem casts with 'as', so a selected room
	/// material becomes null.
	/// </summary>
	private static HouseItemDefinition currentItem = null;
	private static HouseShopCategory currentCategory = HouseShopCategory.Tools;

	/// <summary>
	/// Must stay equal to the length of sortMethods, or the bounds checks in Get/SetSortMethod will
	/// drop categories.
	/// </summary>
	public override int CategoryCount { get { return 9; } }
	
	public static GameObject Push()
	{
		if(instance == null)
		{
			instance = PanelManager.Instance.Push("UI/Game/ShopHouse");
		}
		else
		{
			// On reuse, pending coroutines are stopped (such as the end-of-frame deselect queued
			// after a purchase) before the panel is reactivated. Start is called by hand because
			// Unity runs Start only once per component.
			HouseShopHud hud = instance.GetComponent<HouseShopHud>();
			hud.StopAllCoroutines();
			hud.gameObject.SetActive(true);
			hud.Start();
			PanelManager.Instance.Push(instance);
		}
		return instance;
	}
	
	/// <summary>
	/// Hides the panel and its preview instead of destroying them, so the static instance stays
	/// valid for the next Push.
	/// </summary>
	protected override void DoDestroy()
	{
		gameObject.SetActive(false);
		itemPreviewPanel.gameObject.SetActive(false);
	}
	
	/// <summary>
	/// Lazy iterator: the three material categories map to a HouseMaterialType, and any other index
	/// is passed to GetHouseItemEnum as a HouseShopCategory. GetItemCount must follow the same
	/// mapping.
	/// </summary>
	protected override IEnumerable<ShopItemDefinition> GetItemEnum(int categoryIndex)
	{
		HouseShopCategory category = (HouseShopCategory)categoryIndex;
		switch(category)
		{
			case HouseShopCategory.Walls:
				foreach(var sid in ShopManager.GetHouseMaterialEnum(HouseMaterialType.Wall))
				{
					yield return sid;
				}
				
				break;
			case HouseShopCategory.Floors:
				foreach(var sid in ShopManager.GetHouseMaterialEnum(HouseMaterialType.Floor))
				{
					yield return sid;
				}
				
				break;
			case HouseShopCategory.Doors:
				
				foreach(var sid in ShopManager.GetHouseMaterialEnum(HouseMaterialType.Door))
				{
					yield return sid;
				}
				break;
			default:
				foreach(var sid in ShopManager.GetHouseItemEnum(category))
				{
					yield return sid;
				}
				break;
		}
	}
	
	protected override SortBy GetSortMethod(int categoryIndex)
	{
		// Indexes outside the array fall back to LevelAsc instead of throwing.
		if(categoryIndex < 0 || categoryIndex >= sortMethods.Length)
		{
			return SortBy.LevelAsc;
		}
		return sortMethods[categoryIndex];
	}
	
	protected override void SetSortMethod(SortBy sortMethod, int categoryIndex)
	{
		// Out-of-range indexes are ignored, so nothing is remembered for them.
		if(categoryIndex < 0 || categoryIndex >= sortMethods.Length)
		{
			return;
		}
		
		sortMethods[categoryIndex] = sortMethod;
	}
	
	protected override bool IsValidSortMethod(SortBy sortMethod, int categoryIndex)
	{
		// These three sorts are refused in every category; categoryIndex is not consulted.
		switch (sortMethod)
		{
			case SortBy.Available:
			case SortBy.TimeDesc:
			case SortBy.TimeAsc:
				return false;
		}
		return true;
	}

	protected override void SetCategory(int category)
	{
		base.SetCategory(category);
		
		// Also records the category in the static field, so setInitialCategory reopens on it.
		currentCategory = (HouseShopCategory)category;
	}
	/// <summary>
	/// Static entry point that lets other code preselect a category before Push. A remembered item
	/// from a different category is dropped so it is not restored into the wrong list.
	/// </summary>
	public static void SetCategory(HouseShopCategory category)
	{
		currentCategory = category;
		
		if(currentItem != null && currentItem.ShopCategory != currentCategory)
		{
			currentItem = null;
		}
	}

	protected override void SetCurrentItem(ShopItemDefinition shopItem)
	{
		currentItem = shopItem as HouseItemDefinition;
		// The static field is written before the base call, so it already holds the new item while
		// the base class runs.
		base.SetCurrentItem(shopItem);
	}


	protected override void setInitialCategory()
	{
		// selectedItem is set before setCategory so that the category switch can find the
		// remembered item.
		selectedItem = currentItem;
		setCategory((int)currentCategory, true);
	}
	
	protected override bool CanBuy(ShopItemDefinition shopItem, out FailedActionReason failReason)
	{
		// House items are checked against the local player's house. The price output is discarded
		// because only the yes/no result and the reason are needed here.
		if(shopItem is HouseItemDefinition)
		{
			FarmMoney dummy;
			return StageScript.Instance.FarmData.CanBuy(
					StageScript.Instance.LocalPlayer,
					(HouseItemDefinition)shopItem,
					StageScript.Instance.LocalPlayer.House.HouseData,
					out dummy,
					out failReason);
		}
		else
		{
			// Materials always pass this check; any failure for them is reported later by
			// SetHouseRoomMaterial in OnPurchaseMaterialDialog.
			failReason = FailedActionReason.None;
			// It's a HouseRoomMaterialDefinition, okay to buy
			return true;
		}
	}

	protected override void SelectItem(ShopItemDefinition item)
	{
		// Materials skip the base selection and ask for confirmation first. The dialog text puts a
		// colored category snippet and the item name into the localized confirm template, together
		// with the price.
		if(item is HouseRoomMaterialDefinition)
		{
			// This item applies to the current room
			HouseRoomMaterialDefinition material = item as HouseRoomMaterialDefinition;
			
			FarmMoney moneyNeeded = StageScript.Instance.FarmData.GetPrice(item);
			// In the category snippet, each "/>" gets " tint=1" inserted before it, so the icon
			// takes on the surrounding color.
			PanelManager.Instance.ShowDialog(
				Localization.Get("PurchaseConfirmTitle", true),
				string.Format(Localization.Get("PurchaseConfirmText", true),
					"<color=#AB1836>" + FarmHelper.GetSnippet(material.Category).Replace("/>", " tint=1/>") + " "
					+ Localization.Get(item.FullId, true) + "</color>", moneyNeeded.ToString()),
				false,
				(bool b) => 
				{ 
					OnPurchaseMaterialDialog(material, b); 
				}
			);
		}
		else
		{
			base.SelectItem(item);
		}
	}
	
	/// <summary>
	/// Dialog callback: a decline does nothing. On confirm, the room is found from the tile the
	/// local player stands on, and SetHouseRoomMaterial applies the material to that room index and
	/// reports a failure reason.
	/// </summary>
	private void OnPurchaseMaterialDialog(HouseRoomMaterialDefinition material, bool confirm)
	{
		if(!confirm)
		{
			return;
		}
		
		FailedActionReason failReason;
		
		bool success = false;
		
		Int2 playerTile = StageScript.Instance.LocalPlayer.CurrentHouseTileId;
		Logic.Farm.Buildings.HouseBuilding house = StageScript.Instance.LocalPlayer.House;
		// A missing house or an unknown tile both report NoTile, so failReason is always assigned
		// before it is read below.
		if(house != null)
		{
			HouseTileDefinition tileDef = house.HouseData.ChunkDefinition.GetTileDefinition(playerTile);
			if(tileDef != null)
			{
				// Set the material for the room
				if(StageScript.Instance.LocalPlayer.SetHouseRoomMaterial(
					house, tileDef.RoomIndex, material, out failReason))
				{
					success = true;
				}
			}
			else
			{
				failReason = FailedActionReason.NoTile;
			}
		}
		else
		{
			failReason = FailedActionReason.NoTile;
		}

		// On success, the deselect is queued until the end of the frame and the panel is popped.
		// On failure, a message box shows the localized reason.
		if(success)
		{
			StartCoroutine(Coroutines.DelayUntilEndOfFrame(() => 
				{
					ChangeSelectedItem(null);
				}
			));
			PanelManager.Instance.Pop();
		}
		else
		{
			PanelManager.Instance.ShowMessageBox(
				Localization.Get("CantSelectItem", true), 
				string.Format(Localization.Get("CantSelectItem_Text", true), FarmHelper.Localize(failReason))
			);
		}
	}

	protected override void ChangeSelectedItem(ShopItemDefinition shopItem)
	{
		// Material items arrive here as null after the cast, which clears the player's house
		// selection.
		StageScript.Instance.LocalPlayer.ChangeHouseSelectedItem(shopItem as HouseItemDefinition);
	}
	protected override string GetCategoryName(int categoryIndex)
	{
        // Builds the localization key from the enum name; for example, Walls gives
        // "CategoryWallsName".
        return Localization.Get("Category" + ((HouseShopCategory)categoryIndex).ToString() + "Name", false);
	}
	/// <summary>
	/// Reverse of GetItemEnum: a house item uses its own ShopCategory, and a material uses its
	/// type. Material types other than Wall, Floor and Door fall back to Walls.
	/// </summary>
	protected override int ToCategoryIndex(ShopItemDefinition shopItem)
	{
		if(shopItem is HouseItemDefinition)
		{
			return (int)((HouseItemDefinition)shopItem).ShopCategory;
		}
		else if(shopItem is HouseRoomMaterialDefinition)
		{
			switch(((HouseRoomMaterialDefinition)shopItem).Category)
			{
				case HouseMaterialType.Wall:
					return (int)HouseShopCategory.Walls;
				case HouseMaterialType.Floor:
					return (int)HouseShopCategory.Floors;
				case HouseMaterialType.Door:
					return (int)HouseShopCategory.Doors;
				default:
					return (int)HouseShopCategory.Walls;
			}
		}
		else
		{
			// Items of any other type map to the Count member, outside the categories listed
			// above.
			return (int)HouseShopCategory.Count;
		}
	}
	protected override int GetItemCount(int categoryIndex)
	{
		// Uses the same category-to-source mapping as GetItemEnum, so counts and listed items
		// agree.
		HouseShopCategory category = (HouseShopCategory)categoryIndex;
		switch(category)
		{
			case HouseShopCategory.Walls:
				return ShopManager.GetHouseMaterialCount(HouseMaterialType.Wall);
			case HouseShopCategory.Floors:
				return ShopManager.GetHouseMaterialCount(HouseMaterialType.Floor);
			case HouseShopCategory.Doors:
				return ShopManager.GetHouseMaterialCount(HouseMaterialType.Door);
			default:
				return ShopManager.GetHouseItemCount(category);
		}
	}
	

	
	/// <summary>
	/// Sends each item to the matching typed overload. Items of any other type get an empty button:
	/// no sprite, no badge, the Base package, and not buyable.
	/// </summary>
	protected override void GetButtonData(ShopItemDefinition item, UnlockState unlockState, GameObject buttonInstance, StringBuilder sb, out Sprite sprite,
		out bool canBePlanted, out NotificationIcon notification, out ExpansionPackage package)
	{
		if(item is HouseItemDefinition)
		{
			GetButtonData(item as HouseItemDefinition, unlockState, buttonInstance, sb, out sprite,
				out canBePlanted, out notification, out package);
		}
		else if(item is HouseRoomMaterialDefinition)
		{
			GetButtonData(item as HouseRoomMaterialDefinition, unlockState, buttonInstance, sb, out sprite,
				out canBePlanted, out notification, out package);
		}
		else
		{
			notification = NotificationIcon.None;
			package = ExpansionPackage.Base;
			sprite = null;
			canBePlanted = false;
		}
	}
	
	/// <summary>
	/// Fills a material's button. canBePlanted begins as "unlocked" and is then narrowed by
	/// affordability. The label text goes into sb: the price if unlocked; otherwise the minimum
	/// level plus the level snippet for a level lock, or the locked snippet for any other locked
	/// state.
	/// </summary>
	private void GetButtonData(HouseRoomMaterialDefinition houseItem, UnlockState unlockState, GameObject buttonInstance, StringBuilder sb, out Sprite sprite,
		out bool canBePlanted, out NotificationIcon notification, out ExpansionPackage package)
	{
		canBePlanted = unlockState == UnlockState.Unlocked;

		sprite = SpriteLibrary.GetSprite(houseItem.SpriteId);
		
		package = ExpansionPackage.Base;
		// The package starts as Base, becomes Event if the seasonal event exists, and becomes DLC
		// if the DLC exists. The DLC check runs last, so it wins when both apply.
		if(houseItem.IsEventItem || houseItem.IsEventReward)
		{
			EventDefinition eventDef = EventManager.GetEvent(houseItem.SeasonalEvent);
			if(eventDef != null)
			{
				package = ExpansionPackage.Event;
			}
		}

		if(houseItem.RequiresDLC)
		{
			DLC dlc = DLCManager.GetDLC(houseItem.RequiredDLC);
			if(dlc != null)
			{
				package = ExpansionPackage.DLC;
			}
		}

		if(canBePlanted)
		{
			FailedActionReason dummy;
			FarmMoney price;
			// The price is written even when the player cannot pay, so the button still shows the
			// cost; only canBePlanted turns false.
			bool canPay = StageScript.Instance.FarmData.CanPay(houseItem, out price, out dummy);
			canBePlanted = canBePlanted && canPay;
			price.ToString(sb, false);
		}
		else
		{
			if(unlockState == UnlockState.Locked_Level)
			{
				sb.AppendNumber(houseItem.MinLevel);
				sb.Append(Localization.GetSnippet("{Level}"));
			}
			else
			{
				sb.Append(Localization.GetSnippet("{Locked}"));
			}
		}

		
		// The "new" badge appears only for unlocked items the player has not yet viewed.
		if(!StageScript.Instance.FarmData.IsItemVisited(houseItem) && unlockState == UnlockState.Unlocked)
		{
			notification = NotificationIcon.New;
		}
		else
		{
			notification = NotificationIcon.None;
		}
	}
	
	/// <summary>
	/// Fills a house item's button by the same rules as the material overload: package priority
	/// (DLC over Event over Base), price or lock text in sb, and the "new" badge only when unlocked
	/// and not viewed.
	/// </summary>
	private void GetButtonData(HouseItemDefinition houseItem, UnlockState unlockState, GameObject buttonInstance, StringBuilder sb, out Sprite sprite,
		out bool canBePlanted, out NotificationIcon notification, out ExpansionPackage package)
	{
        canBePlanted = unlockState == UnlockState.Unlocked;

        sprite = SpriteLibrary.GetSprite(houseItem.SpriteId);
        
		package = ExpansionPackage.Base;
		if(houseItem.IsEventItem || houseItem.IsEventReward)
		{
			EventDefinition eventDef = EventManager.GetEvent(houseItem.SeasonalEvent);
			if(eventDef != null)
			{
				package = ExpansionPackage.Event;
			}
		}

		if(houseItem.RequiresDLC)
		{
			DLC dlc = DLCManager.GetDLC(houseItem.RequiredDLC);
			if(dlc != null)
			{
				package = ExpansionPackage.DLC;
			}
		}

		if(canBePlanted)
		{
			FailedActionReason dummy;
			FarmMoney price;
			bool canPay = StageScript.Instance.FarmData.CanPay(houseItem, out price, out dummy);
			canBePlanted = canBePlanted && canPay;
			price.ToString(sb, false);
		}
		else
		{
			if(unlockState == UnlockState.Locked_Level)
			{
				sb.AppendNumber(houseItem.MinLevel);
				sb.Append(Localization.GetSnippet("{Level}"));
			}
			else
			{
				sb.Append(Localization.GetSnippet("{Locked}"));
			}
		}

		
		if(!StageScript.Instance.FarmData.IsItemVisited(houseItem) && unlockState == UnlockState.Unlocked)
		{
			notification = NotificationIcon.New;
		}
		else
		{
			notification = NotificationIcon.None;
		}
	}
	
	
	
	/// <summary>
	/// Items of neither house type leave the preview panel as it was.
	/// </summary>
	protected override void setItemPreviewPanel(ShopItemDefinition item)
	{
		if(item is HouseItemDefinition)
		{
			setItemPreviewPanel((HouseItemDefinition)item);
		}
		else if(item is HouseRoomMaterialDefinition)
		{
			setItemPreviewPanel((HouseRoomMaterialDefinition)item);
		}
	}
	
	/// <summary>
	/// Only the two level-lock states count as locked here; any other state shows the real name and
	/// the price. isUnlocked is then reused to mean "can pay", which decides whether "Buy" is shown
	/// in red.
	/// </summary>
	private void setItemPreviewPanel(HouseRoomMaterialDefinition houseItem)
	{
		
		UnlockState unlockState = StageScript.Instance.FarmData.IsUnlocked(houseItem);
		bool isUnlocked = unlockState != UnlockState.Locked_ItemLevel && unlockState != UnlockState.Locked_Level;
		SelectedNameLabel.text = isUnlocked ? Localization.Get(houseItem.FullId, true) : Localization.Get("LockedItemName", true);
		// No level, just hide this
		SelectedLevelProgress.enabled = false;
		FailedActionReason failReason = FailedActionReason.None;
		// detailValues is a shared builder, so it is cleared before each preview is written.
		detailValues.Length = 0;
		
		if(!isUnlocked)
		{
			ShowItemLockedText(houseItem);
		}
		else
		{
			FarmMoney price;
			isUnlocked = StageScript.Instance.FarmData.CanPay(houseItem, out price, out failReason);

			detailValues.Append("<align=left>");
			if(!isUnlocked)
			{
				detailValues.Append(DetailRedTag);
			}
			detailValues.Append(Localization.Get("Buy", true));
			if(!isUnlocked)
			{
				detailValues.Append("</color>");
			}
			// TextMeshPro rich text: a 1px line height makes the right-aligned price on the next
			// line share the row with the left-aligned "Buy". The line height then goes back to
			// 39px for the lines that follow.
			detailValues.Append("<line-height=1px>\n<align=right>");
			FarmHelper.FormatWinnings(price, houseItem.BuyXp, detailValues, false, false);
			detailValues.Append("<line-height=39px>");
			detailValues.AppendLine();
		}
		
		FarmHelper.SetLabelText(DetailValuesLabel, detailValues);
		Update3DPreview(houseItem);
	}
	/// <summary>
	/// Same layout as the material preview, plus a furniture details section for Decoration and
	/// Tools items once they are unlocked.
	/// </summary>
	private void setItemPreviewPanel(HouseItemDefinition houseItem)
	{
		UnlockState unlockState = StageScript.Instance.FarmData.IsUnlocked(houseItem);
		bool isUnlocked = unlockState != UnlockState.Locked_ItemLevel && unlockState != UnlockState.Locked_Level;
		SelectedNameLabel.text = isUnlocked ? Localization.Get(houseItem.FullId, true) : Localization.Get("LockedItemName", true);

		// No level, just hide this
		SelectedLevelProgress.enabled = false;
		FailedActionReason failReason = FailedActionReason.None;
		detailValues.Length = 0;
		
		if(!isUnlocked)
		{
			ShowItemLockedText(houseItem);
		}
		else
		{
			FarmMoney price;
			isUnlocked = StageScript.Instance.FarmData.CanPay(houseItem, out price, out failReason);

			detailValues.Append("<align=left>");
			if(!isUnlocked)
			{
				detailValues.Append(DetailRedTag);
			}
			detailValues.Append(Localization.Get("Buy", true));
			if(!isUnlocked)
			{
				detailValues.Append("</color>");
			}
			detailValues.Append("<line-height=1px>\n<align=right>");
			FarmHelper.FormatWinnings(price, houseItem.BuyXp, detailValues, false, false);
			detailValues.Append("<line-height=39px>");
			detailValues.AppendLine();
			
			
			switch(houseItem.Category)
			{
				case HouseItemType.Decoration:
				case HouseItemType.Tools:
					setBaseFurnitureDetails(houseItem);
					break;
			}
		}
		
		FarmHelper.SetLabelText(DetailValuesLabel, detailValues);
		
		Update3DPreview(houseItem);
	}
	
	private void setBaseFurnitureDetails(HouseItemDefinition def)
	{
		
	}
	
	protected override GameObject LoadPreviewPanelGameObject()
	{
		// The preview rig is spawned 10 units up and 10 units forward from the player's position.
		GameObject prefab = ShopManager.LoadResourceGameObject("base", "ItemPreviewHouse", string.Empty);
		GameObject go = (GameObject)Instantiate(prefab);
		go.transform.position = StageScript.Instance.Player.transform.position + new Vector3(0, 10, 10);
		return go;
	}
	
	/// <summary>
	/// Rebuilds the 3D preview for a house item. A dedicated preview prefab is used if set,
	/// otherwise the normal prefab. The copy is then silenced, re-skinned if locked, moved onto the
	/// camera's layer, and framed by category and layer.
	/// </summary>
	private void Update3DPreview(HouseItemDefinition houseItem)
	{
		HouseResourceDefinition res = ShopManager.GetResources<HouseResourceDefinition>(houseItem);
			
		// Destroy existing preview object - if we don't, the position is updated, but 
		// the object itself stays
		Destroy(itemPreviewPanel.previewGO);
		
		GameObject preview = res.PreviewPrefab != null ? res.PreviewPrefab : res.Prefab;
		
		// Particles, lights and audio are stopped or disabled so the copy shows no effects or
		// sound in the shop.
		itemPreviewPanel.previewGO = (GameObject)Instantiate(preview);
		// Stop any particle systems and audio sources
		ParticleSystem[] particles = itemPreviewPanel.previewGO.GetComponentsInChildren<ParticleSystem>();
		foreach(var ps in particles)
		{
			ps.Stop();
		}
		Light[] lights = itemPreviewPanel.previewGO.GetComponentsInChildren<Light>();
		foreach(var l in lights)
		{
			l.enabled = false;
		}
		AudioSource[] audioSources = itemPreviewPanel.previewGO.GetComponentsInChildren<AudioSource>();
		foreach(var source in audioSources)
		{
			source.Stop();
			source.volume = 0;
		}

		UnlockState unlockState = StageScript.Instance.FarmData.IsUnlocked(houseItem);
		// Uses the same definition of "locked" as setItemPreviewPanel: only the two level-lock
		// states.
		bool isLocked = unlockState == UnlockState.Locked_Level || unlockState == UnlockState.Locked_ItemLevel;

		if(isLocked)
		{
			// Apply the locked shader
			int propID = Shader.PropertyToID("_MainTex");
			MeshRenderer[] renderers = itemPreviewPanel.previewGO.GetComponentsInChildren<MeshRenderer>();
			foreach(var mes in renderers)
			{
				// Every material slot gets a new LockedMaterial copy that keeps the original
				// _MainTex. The array is assigned back because changing its elements alone does
				// not update the renderer.
				Material[] materials = mes.materials;
				for(int i=0 ; i<materials.Length ; i++)
				{
					Material newMat = new Material(LockedMaterial);
					if(materials[i].HasProperty(propID))
					{
						Texture mainTex = materials[i].GetTexture(propID);
						if(mainTex == null)
						{
							Debug.LogWarning("Albedo is null!");
						}
						newMat.SetTexture(propID, mainTex);
					}
					materials[i] = newMat;
				}
				mes.materials = materials;
			}
			
			// This one's a simple copy and paste
			SkinnedMeshRenderer[] smrs = itemPreviewPanel.previewGO.GetComponentsInChildren<SkinnedMeshRenderer>();
			foreach(var mes in smrs)
			{
				Material[] materials = mes.materials;
				for(int i=0 ; i<materials.Length ; i++)
				{
					Material newMat = new Material(LockedMaterial);
					if(materials[i].HasProperty(propID))
					{
						Texture mainTex = materials[i].GetTexture(propID);
						if(mainTex == null)
						{
							Debug.LogWarning("Albedo is null!");
						}
						newMat.SetTexture(propID, mainTex);
					}
					materials[i] = newMat;
				}
				mes.materials = materials;
			}
		}
		
		// The copy goes on the camera target's layer so the preview camera renders it.
		SceneUtils.SetLayerRecursive(itemPreviewPanel.previewGO, itemPreviewPanel.cameraTarget.gameObject.layer);

		// Don't parent to the camera target, since we want to be able to move that without moving the object
		itemPreviewPanel.previewGO.transform.SetParent(itemPreviewPanel.gameObject.transform);
		itemPreviewPanel.previewGO.transform.localPosition = Vector3.zero;

		// Turns the model around the vertical axis by the resource's shop angle. The Appliance
		// branch below replaces this with a fixed 180° local rotation.
		itemPreviewPanel.previewGO.transform.rotation = Quaternion.AngleAxis(res.ShopPreviewRotation, Vector3.up);


		Int2 tileSize = Int2.One;
		bool requiresWallAlignment = false;
		if(ShopItemTypeHelper.IsFurniture(houseItem.Category))
		{
			HouseFurnitureDefinition furn = (HouseFurnitureDefinition)houseItem;
			tileSize = furn.Size;
			// Wall and corner furniture is pushed back along z to 4 minus its depth; for example,
			// a depth of 2 tiles places it at z = 2.
			requiresWallAlignment = furn.RequiresWall || furn.RequiresCorner;
		}
		int sizeY = tileSize.y;
		
		if(requiresWallAlignment)
		{
			itemPreviewPanel.previewGO.transform.localPosition = new Vector3(
				0,
				0,
				4 - sizeY
			);
		}
		
		GameObject table = itemPreviewPanel.gameObject.GetChildWithSuffix("Table", true);
		// Appliances are checked before the furniture branch, so an appliance always gets the
		// table view. The table is shown, the model is raised 0.5, and the distance is half the
		// tile-size diagonal plus 1; for example, a 2×2 item gives 2.83 × 0.5 + 1 ≈ 2.41.
		if(houseItem.Category == HouseItemType.Appliance)
		{
			table.SetActive(true);

			itemPreviewPanel.previewGO.transform.localPosition = new Vector3(0, 0.5f, 0);
			itemPreviewPanel.previewGO.transform.localRotation = Quaternion.AngleAxis(180, Vector3.up);
			itemPreviewPanel.cameraTarget.transform.localPosition = new Vector3(0, 0.8f, 0);
			itemPreviewPanel.camera.Distance = tileSize.ToVector2().magnitude * 0.5f * 1f + 1.0f;
			itemPreviewPanel.camera.Pitch = 9;
		}
		else if(houseItem is HouseFurnitureDefinition)
		{
			table.SetActive(false);
			// Other furniture uses the same diagonal rule plus 3. Pitch and target height follow
			// the layer: ceiling items are viewed from below, floor items from above.
			itemPreviewPanel.camera.Distance = tileSize.ToVector2().magnitude * 0.5f * 1f + 3.0f;


			switch(((HouseFurnitureDefinition)houseItem).Layer)
			{
				case HouseTileContentsLayers.Ceiling:
					itemPreviewPanel.camera.Pitch = -9;
					itemPreviewPanel.cameraTarget.transform.localPosition = new Vector3(0, 1.8f, requiresWallAlignment ? 4 - sizeY : 0);
					break;
				
				case HouseTileContentsLayers.Mid:
					itemPreviewPanel.camera.Pitch = 6;
					itemPreviewPanel.cameraTarget.transform.localPosition = new Vector3(0, 1.0f, requiresWallAlignment ? 4 - sizeY : 0);
					break;
				
				case HouseTileContentsLayers.Floor:
					itemPreviewPanel.camera.Pitch = 15;
					itemPreviewPanel.cameraTarget.transform.localPosition = new Vector3(0, 0.25f, requiresWallAlignment ? 4 - sizeY : 0);
					break;
			}
		}
		else
		{
			itemPreviewPanel.camera.Pitch = 6;
			table.SetActive(false);
			itemPreviewPanel.cameraTarget.transform.localPosition = new Vector3(0, 1.0f, requiresWallAlignment ? 4 - sizeY : 0);
			itemPreviewPanel.camera.Distance = tileSize.ToVector2().magnitude * 0.5f * 1f + 3.0f;
		}
		
		// Inside the house, the preview's floor, wall and ceiling use the materials of the room
		// the player stands in.
		if(StageScript.Instance.LocalPlayer.IsInHouse)
		{
			// We're in the house, so let's have a pretty background
			HouseTile tile = StageScript.Instance.LocalPlayer.CurrentHouseTile;
			if(tile != null)
			{
				HouseRoom room = tile.Room;
				HouseRoomFloorResourceDefinition floorRes = ShopManager.GetResources<HouseRoomFloorResourceDefinition>(room.Floor);
				HouseRoomWallResourceDefinition wallRes = ShopManager.GetResources<HouseRoomWallResourceDefinition>(room.Wall);
				

				MeshRenderer floorRenderer = itemPreviewPanel.gameObject.GetComponentInChildrenWithSuffix<MeshRenderer>("Floor", false);
				MeshRenderer wallRenderer = itemPreviewPanel.gameObject.GetComponentInChildrenWithSuffix<MeshRenderer>("Wall", false);
				MeshRenderer ceilingRenderer = itemPreviewPanel.gameObject.GetComponentInChildrenWithSuffix<MeshRenderer>("Ceiling", false);
				floorRenderer.material = floorRes.FloorMaterial;
				wallRenderer.material = wallRes.WallMaterial;
				ceilingRenderer.material = wallRes.CeilingMaterial;
			}
		}
	}
	
	/// <summary>
	/// Rebuilds the preview for a room material. The old model is destroyed and the table is
	/// hidden, then the camera is framed by material type. Only doors get a spawned model; walls
	/// and floors show up through the background renderers below.
	/// </summary>
	private void Update3DPreview(HouseRoomMaterialDefinition houseMaterial)
	{
		HouseMaterialResourceDefinition res = ShopManager.GetResources(houseMaterial);
		// Destroy existing preview object - if we don't, the position is updated, but 
		// the object itself stays
		Destroy(itemPreviewPanel.previewGO);
		
		GameObject table = itemPreviewPanel.gameObject.GetChildWithSuffix("Table", true);
		{
			table.SetActive(false);
		}
		
		itemPreviewPanel.camera.Pitch = 6;
		switch(houseMaterial.Category)
		{
			case HouseMaterialType.Wall:
				itemPreviewPanel.cameraTarget.transform.localPosition = new Vector3(0, 1.0f, 2);
				itemPreviewPanel.camera.Distance = 5;
				itemPreviewPanel.camera.Pitch = 6;
				break;
			case HouseMaterialType.Door:
				itemPreviewPanel.cameraTarget.transform.localPosition = new Vector3(0, 1, 3);
				itemPreviewPanel.camera.Distance = 4;
				itemPreviewPanel.camera.Pitch = 6;
				
				// An empty holder is placed 3 units deep and turned 180°, with the door exit
				// prefab as its child. The door's FarmWall component is disabled and the holder is
				// moved to the preview layer.
				itemPreviewPanel.previewGO = new GameObject();
				itemPreviewPanel.previewGO.transform.parent = itemPreviewPanel.gameObject.transform;
				itemPreviewPanel.previewGO.transform.localPosition = new Vector3(0, 0, 3);
				itemPreviewPanel.previewGO.transform.localRotation = Quaternion.AngleAxis(180, Vector3.up);
				
				GameObject doorGO = (GameObject)Instantiate(((HouseRoomDoorResourceDefinition)res).DoorExitPrefab, itemPreviewPanel.previewGO.transform);
				doorGO.transform.Reset();

				FarmWall mainWall = doorGO.GetComponentInChildren<FarmWall>(true);
				if(mainWall != null)
				{
					mainWall.enabled = false;
				}

				SceneUtils.SetLayerRecursive(itemPreviewPanel.previewGO, GameGlobals.LayerPreview);

				break;
			default:
				itemPreviewPanel.cameraTarget.transform.localPosition = new Vector3(0, 0.5f, 0);
				itemPreviewPanel.camera.Distance = 4f;
				itemPreviewPanel.camera.Pitch = 9;
			
				break;
		}

		if(StageScript.Instance.LocalPlayer.IsInHouse)
		{
			// We're in the house, so let's have a pretty background
			HouseTile tile = StageScript.Instance.LocalPlayer.CurrentHouseTile;
			if(tile != null)
			{
				HouseRoom room = tile.Room;
				HouseRoomFloorResourceDefinition floorRes = ShopManager.GetResources<HouseRoomFloorResourceDefinition>(room.Floor);
				HouseRoomWallResourceDefinition wallRes = ShopManager.GetResources<HouseRoomWallResourceDefinition>(room.Wall);
				

				MeshRenderer floorRenderer = itemPreviewPanel.gameObject.GetComponentInChildrenWithSuffix<MeshRenderer>("Floor", false);
				MeshRenderer wallRenderer = itemPreviewPanel.gameObject.GetComponentInChildrenWithSuffix<MeshRenderer>("Wall", false);
				MeshRenderer ceilingRenderer = itemPreviewPanel.gameObject.GetComponentInChildrenWithSuffix<MeshRenderer>("Ceiling", false);
				floorRenderer.material = floorRes.FloorMaterial;
				wallRenderer.material = wallRes.WallMaterial;
				ceilingRenderer.material = wallRes.CeilingMaterial;
				
				// After the current room is applied as the background, the candidate material
				// replaces the floor, or the wall and ceiling, so the player sees it in their own
				// room.
				if(houseMaterial.Category == HouseMaterialType.Floor)
				{
					floorRenderer.material = ((HouseRoomFloorResourceDefinition)res).FloorMaterial;
				}
				else if(houseMaterial.Category == HouseMaterialType.Wall)
				{
					wallRenderer.material = ((HouseRoomWallResourceDefinition)res).WallMaterial;
					ceilingRenderer.material = ((HouseRoomWallResourceDefinition)res).CeilingMaterial;
				}
			}
		}
	}
	
}
