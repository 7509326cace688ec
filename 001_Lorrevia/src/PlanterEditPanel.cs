using System.Collections.Generic;
using Logic.Mode;

//-------------------------------------------------------------------------------------------------//
// Panel for choosing the crop or flower grown in a planter (like SignEditPanel)
//-------------------------------------------------------------------------------------------------//
class PlanterEditPanel : DecorationItemPanel<FarmItemDefinition>
{
	protected override IEnumerable<FarmItemDefinition> Items
	{
		get { return ShopManager.GetPlanterItems(); }
	}

	// Disabled items and items from unowned DLC get no button.
	protected override bool Offers(FarmItemDefinition item)
	{
		return item.IsEnabled && !(item.RequiresDLC && !FarmManager.Instance.OwnsDLC(item.RequiredDLC));
	}

	protected override bool IsCurrent(FarmItemDefinition item)
	{
		return decoration.PlanterContents != null && decoration.PlanterContents.Item == item;
	}

	protected override void Apply(FarmItemDefinition item)
	{
		decoration.SetPlanterData(player, item);
	}
}
