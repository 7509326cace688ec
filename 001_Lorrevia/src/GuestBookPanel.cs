using Logic.Farm.Buildings;
using Lorrevia.Utils;

//-------------------------------------------------------------------------------------------------//
// Panel of a guest book: the player signs it with one of the prepared texts (by index)
//-------------------------------------------------------------------------------------------------//
class GuestBookPanel : MilkPanel
{
	Decoration decoration;
	LocalPlayerScript player;

	public void SetDecoration(Decoration decoration, LocalPlayerScript player)
	{
		this.decoration = decoration;
		this.player = player;
	}

	public void ActionSign(int textId)
	{
		// Applied after the panel has closed, so the confirm input does not reach the player.
		StartCoroutine(Coroutines.DelayUntilEndOfFrame(() =>
		{
			decoration.SignGuestbook(player, textId);
			player.Resume();
		}));

		base.ActionBack();
	}

	public override void ActionBack()
	{
		StartCoroutine(Coroutines.DelayUntilEndOfFrame(() => { player.Resume(); }));
		base.ActionBack();
	}
}
