/// <summary>
/// Most actions have a Denied twin one value higher; NoAction, Shop and Interact have none.
/// </summary>
public enum PlayerAvailableAction
{
	NoAction,
	Shop,
	Plow,
	PlowDenied,
	Water,
	WaterDenied,
	Feed,
	FeedDenied,
	BuyShopItem,
	BuyShopItemDenied,
	Harvest,
	HarvestDenied,
	Fish,
	FishDenied,
	SellResources,
	SellResourcesDenied,
	BuyResources,
	BuyResourcesDenied,
	Refuel,
	RefuelDenied,
	ImproveWonder,
	ImproveWonderDenied,
	Move,
	MoveDenied,
	BuyChunk,
	BuyChunkDenied,
	Teleport,
	TeleportDenied,
	Interact,
	AdvanceJob,
	AdvanceJobDenied,
	Count
}
