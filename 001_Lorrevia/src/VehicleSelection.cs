/*
 * Holds one vehicle's customization: body, pattern and antenna definitions plus two colour
 * indices. It saves these as XML attributes holding each definition's FullId, or over the network
 * as FullIdHash ints in a fixed order. Setting Body resets Pattern to that body's default pattern,
 * so Body must be set before Pattern. The constructor that takes parts, Assign and ToXml call
 * checkNull, which replaces any missing definition with the category default.
 */
using Lorrevia.Utils;
using System.Xml.Linq;
using UnityEngine;
using UnityEngine.Networking;

public class VehicleSelection
{
	/// <summary>
	/// This is kept behind the Body property so that changing the body also resets the pattern.
	/// </summary>
	protected VehicleBodyDefinition body;

	public VehiclePatternDefinition Pattern;

	public VehicleAntennaDefinition Antenna;

	public const int DefaultPrimaryColor = 6;

	public const int DefaultSecondaryColor = 2;

	public int PrimaryColor;

	public int SecondaryColor;

	public VehicleSelection()
	{
		body = VehicleManager.GetDefaultItem<VehicleBodyDefinition>(VehicleCustomizationCategory.Body);
		// The default pattern depends on the body, so the body is chosen first.
		Pattern = VehicleManager.GetDefaultItem<VehiclePatternDefinition>(VehicleCustomizationCategory.Pattern, body);
		Antenna = VehicleManager.GetDefaultItem<VehicleAntennaDefinition>(VehicleCustomizationCategory.Antenna);
		// These literals equal DefaultPrimaryColor and DefaultSecondaryColor.
		PrimaryColor = 6;
		SecondaryColor = 2;
	}

	public VehicleSelection(VehicleSelection otherSelection)
	{
		Assign(otherSelection);
	}

	public VehicleSelection(VehicleBodyDefinition bodyId, VehicleAntennaDefinition antennaId, VehiclePatternDefinition pattern, int primaryColor, int secondaryColor)
	{
		body = bodyId;
		Antenna = antennaId;
		Pattern = pattern;
		PrimaryColor = primaryColor;
		SecondaryColor = secondaryColor;
		checkNull();
	}

	public VehicleBodyDefinition Body
	{
		get
		{
			return body;
		}
		set
		{
			// Setting the same body keeps the current pattern.
			if (body == value)
			{
				return;
			}
			body = value;
			// A pattern chosen before a body change is replaced by the new body's default.
			Pattern = VehicleManager.GetDefaultItem<VehiclePatternDefinition>(VehicleCustomizationCategory.Pattern, body);
		}
	}

	private void checkNull()
	{
		if (body == null)
		{
			body = VehicleManager.GetDefaultItem<VehicleBodyDefinition>(VehicleCustomizationCategory.Body);
		}
		if (Pattern == null)
		{
			// This fallback pattern is looked up without a body, unlike the constructor and the
			// Body setter.
			Pattern = VehicleManager.GetDefaultItem<VehiclePatternDefinition>(VehicleCustomizationCategory.Pattern);
		}
		if (Antenna == null)
		{
			Antenna = VehicleManager.GetDefaultItem<VehicleAntennaDefinition>(VehicleCustomizationCategory.Antenna);
		}
	}

	public void Assign(VehicleSelection selection)
	{
		// Body is copied through the property before Pattern, so the default pattern the setter
		// picks is then overwritten by the copied pattern. Swapping these two lines would lose the
		// copied pattern.
		Body = selection.Body;
		Antenna = selection.Antenna;
		Pattern = selection.Pattern;
		PrimaryColor = selection.PrimaryColor;
		SecondaryColor = selection.SecondaryColor;
		checkNull();
	}

	public void ToXml(XElement xe)
	{
		// Null definitions are filled with defaults first so that FullId is never read from null.
		checkNull();
		XDocHelper.SetAttribute(xe, "body", Body.FullId);
		XDocHelper.SetAttribute(xe, "antenna", Antenna.FullId);
		XDocHelper.SetAttribute(xe, "pattern", Pattern.FullId);
		XDocHelper.SetIntAttribute(xe, "color", PrimaryColor);
		XDocHelper.SetIntAttribute(xe, "secondaryColor", SecondaryColor);
	}

	public void Write(NetworkWriter writer)
	{
		// Write does not call checkNull. The order body, antenna, pattern, primary colour,
		// secondary colour must match Read exactly.
		writer.Write(Body.FullIdHash);
		writer.Write(Antenna.FullIdHash);
		writer.Write(Pattern.FullIdHash);
		writer.Write(PrimaryColor);
		writer.Write(SecondaryColor);
	}

	public static VehicleSelection Read(NetworkReader reader)
	{
		// Reads the values in the same order Write produced them. If a hash lookup yields null,
		// the constructor's checkNull substitutes the default.
		VehicleBodyDefinition vehicleItemByHash = VehicleManager.GetVehicleItemByHash<VehicleBodyDefinition>(reader.ReadInt32());
		VehicleAntennaDefinition vehicleItemByHash2 = VehicleManager.GetVehicleItemByHash<VehicleAntennaDefinition>(reader.ReadInt32());
		VehiclePatternDefinition vehicleItemByHash3 = VehicleManager.GetVehicleItemByHash<VehiclePatternDefinition>(reader.ReadInt32());
		int ppri = reader.ReadInt32();
		int psec = reader.ReadInt32();
		// The constructor takes the antenna before the pattern, unlike the stream order, which
		// puts the pattern before the antenna.
		return new VehicleSelection(vehicleItemByHash, vehicleItemByHash2, vehicleItemByHash3, ppri, psec);
	}

	public static VehicleSelection FromXml(XElement xe)
	{
		// Definitions are looked up by the FullId strings that ToXml wrote; null results are
		// replaced with defaults by the constructor's checkNull.
		VehicleBodyDefinition vehicleItem = VehicleManager.GetVehicleItem<VehicleBodyDefinition>(xe.GetAttribute("body"));
		VehicleAntennaDefinition vehicleItem2 = VehicleManager.GetVehicleItem<VehicleAntennaDefinition>(xe.GetAttribute("antenna"));
		VehiclePatternDefinition vehicleItem3 = VehicleManager.GetVehicleItem<VehiclePatternDefinition>(xe.GetAttribute("pattern"));
		int ppri = xe.ParseIntAttribute("color");
		int psec = xe.ParseIntAttribute("secondaryColor");
		return new VehicleSelection(vehicleItem, vehicleItem2, vehicleItem3, ppri, psec);
	}
}
