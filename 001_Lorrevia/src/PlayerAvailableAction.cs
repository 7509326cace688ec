/// <summary>
/// Most actions have a Denied twin one value higher; NoAction and Shop have none, and Interact's
/// twin, InteractDenied, was added later, after AdvanceJobDenied.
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
	InteractDenied,
	MakeRecipe,
	MakeRecipeDenied,
	FillFuel,
	FillFuelDenied,
	Count
}
