/*
 * Contract for a gesture location: an id, slot count and indexed slots, resources, rotation, world
 * position, slotted and occupied flags, and an event that passes the location.
 */
using System;
namespace Logic.Farm
{
	public interface IGestureLocation
	{
		uint Id { get; }

		event Action<IGestureLocation> OnMovedOrRecycled;

		bool IsSlotted { get; }

		IGestureResourceDefinition GetResources();

		int SlotCount { get; }

		DecorationSlot GetSlot(int slotIndex);

		int Rotation { get; }

		UnityEngine.Vector3 WorldPosition { get; }

		bool IsOccupied { get; }
	}
}
