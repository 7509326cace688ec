/*
 * Packs appliance slot and rotation values into one int as decimal digits and unpacks them again;
 * slots must stay within 0–9 to round-trip.
 */
using Lorrevia.Utils;

public static class ApplianceHelper
{
	public static int EncodeApplianceMove(int slotFrom, int slotTo, int rotationTo)
	{
		// For example, from 3, to 5 and rotation 2 give 3 + 50 + 200 = 253, which decodes back to
		// the same three values.
		return slotFrom + slotTo * 10 + rotationTo * 100;
	}

	public static void DecodeApplianceMove(int value, out int slotFrom, out int slotTo, out int rotationTo)
	{
		rotationTo = value / 100;
		slotTo = value / 10 % 10;
		slotFrom = value % 10;
	}

	public static int EncodeApplianceSlot(int slot, int rotation)
	{
		return slot + rotation * 10;
	}

	public static int DecodeApplianceSlot(int value, out int rotation)
	{
		rotation = value / 10;
		return value % 10;
	}
}
