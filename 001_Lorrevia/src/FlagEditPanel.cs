using System.Collections.Generic;

//-------------------------------------------------------------------------------------------------//
// Panel for choosing the flag shown on a flag pole (like SignEditPanel)
//-------------------------------------------------------------------------------------------------//
class FlagEditPanel : DecorationItemPanel<FlagDefinition>
{
	protected override IEnumerable<FlagDefinition> Items
	{
		get { return ShopManager.FlagList; }
	}

	protected override bool IsCurrent(FlagDefinition flag)
	{
		// A decoration with no flag yet has null FlagContents, so no definition is marked current
		// for it.
		return decoration.FlagContents != null && decoration.FlagContents.Flag == flag;
	}

	protected override void Apply(FlagDefinition flag)
	{
		decoration.SetFlagData(player, flag);
	}
}
