/*
 * House shop resource that also carries a list of emote definitions. It gives
 * IGestureResourceDefinition users that same list instance.
 */
using System.Collections.Generic;

using Logic.Farm;

using UnityEngine;

[CreateAssetMenu(fileName = "ShopResource", menuName = "Definitions/House/GestureResource")]
public class HouseGestureResourceDefinition : HouseResourceDefinition, IGestureResourceDefinition
{
	public List<ResourceEmoteDefinition> Emotes;

	List<ResourceEmoteDefinition> IGestureResourceDefinition.Emotes
	{
		get
		{
			return this.Emotes;
		}
	}
}
