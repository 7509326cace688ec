/*
 * Contract exposing a list of ResourceEmoteDefinition emotes.
 */
using System.Collections.Generic;
namespace Logic.Farm
{
	public interface IGestureResourceDefinition
	{
		List<ResourceEmoteDefinition> Emotes { get; }
	}
}
