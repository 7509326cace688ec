/*
 * Holds one pet's look: body, collar and tag definitions, three color indices and a scale. A
 * selection is built from defaults, copied, or rebuilt from XML or a network stream. Every path
 * that takes outside definitions runs checkNull, so a missing part falls back to the PetManager
 * default. XML stores each part's FullId string, while the network form stores FullIdHash ints, so
 * both ends must compute the same hashes.
 */
using System.Xml.Linq;

using Lorrevia.Utils;

using UnityEngine.Networking;

public class PetSelection
{
	/// <summary>
	/// Starts from PetManager's default item in each category and the Default constants below.
	/// </summary>
	public PetSelection()
	{
		this.Body = PetManager.GetDefaultItem<PetBodyDefinition>(PetCustomizationCategory.Pet);
		this.Collar = PetManager.GetDefaultItem<PetCollarDefinition>(PetCustomizationCategory.Collar);
		this.Tag = PetManager.GetDefaultItem<PetTagDefinition>(PetCustomizationCategory.Tag);
		this.EyeColor = DefaultEyeColor;
		this.CollarColor = DefaultCollarColor;
		this.DetailColor = DefaultDetailColor;
		this.Scale = DefaultScale;
	}

	/// <summary>
	/// Copy constructor. Assign copies references, so both selections share the same definition
	/// assets.
	/// </summary>
	public PetSelection(PetSelection otherSelection)
	{
		this.Assign(otherSelection);
	}

	/// <summary>
	/// checkNull replaces any null part with its default; the color and scale values are kept
	/// exactly as given.
	/// </summary>
	public PetSelection(PetBodyDefinition bodyId, PetCollarDefinition collarId, PetTagDefinition tagId, int eyeColor, int collarColor, int detailColor, float scale)
	{
		this.Body = bodyId;
		this.Collar = collarId;
		this.Tag = tagId;
		this.EyeColor = eyeColor;
		this.CollarColor = collarColor;
		this.DetailColor = detailColor;
		this.Scale = scale;

		checkNull();
	}

	/// <summary>
	/// False when there is no body or its BodyType is None. Collar and tag are not checked.
	/// </summary>
	public bool IsValid
	{
		get
		{
			return this.Body != null && this.Body.BodyType != PetBodyTypes.None;
		}
	}

	/// <summary>
	/// Fills only the null parts with category defaults and leaves colors and scale untouched.
	/// </summary>
	void checkNull()
	{
		if (this.Body == null)
		{
			this.Body = PetManager.GetDefaultItem<PetBodyDefinition>(PetCustomizationCategory.Pet);
		}
		if (this.Collar == null)
		{
			this.Collar = PetManager.GetDefaultItem<PetCollarDefinition>(PetCustomizationCategory.Collar);
		}
		if (this.Tag == null)
		{
			this.Tag = PetManager.GetDefaultItem<PetTagDefinition>(PetCustomizationCategory.Tag);
		}
	}

	public void Assign(PetSelection selection)
	{
		this.Body = selection.Body;
		this.Collar = selection.Collar;
		this.Tag = selection.Tag;
		this.EyeColor = selection.EyeColor;
		this.CollarColor = selection.CollarColor;
		this.DetailColor = selection.DetailColor;
		this.Scale = selection.Scale;

		checkNull();
	}

	/// <summary>
	/// checkNull runs first, so any missing part is written as its category default.
	/// </summary>
	public void ToXml(XElement xe)
	{
		checkNull();
		XDocHelper.SetAttribute(xe, "body", Body.FullId);
		XDocHelper.SetAttribute(xe, "collar", Collar.FullId);
		XDocHelper.SetAttribute(xe, "tag", Tag.FullId);
		XDocHelper.SetIntAttribute(xe, "eyeColor", EyeColor);
		XDocHelper.SetIntAttribute(xe, "collarColor", CollarColor);
		XDocHelper.SetIntAttribute(xe, "detailColor", DetailColor);
		XDocHelper.SetFloatAttribute(xe, "scale", Scale);
	}

	/// <summary>
	/// Field order must match Read exactly: three id hashes, three color ints, then the scale
	/// float.
	/// </summary>
	public void Write(NetworkWriter writer)
	{

		writer.Write(this.Body.FullIdHash);
		writer.Write(this.Collar.FullIdHash);
		writer.Write(this.Tag.FullIdHash);
		writer.Write(this.EyeColor);
		writer.Write(this.CollarColor);
		writer.Write(this.DetailColor);
		writer.Write(this.Scale);
	}

	/// <summary>
	/// Reads in the same order Write uses. Hashes are resolved through PetManager, and the
	/// constructor swaps any null result for the default.
	/// </summary>
	public static PetSelection Read(NetworkReader reader)
	{
		PetBodyDefinition body = PetManager.GetPetItemByHash<PetBodyDefinition>(reader.ReadInt32());
		PetCollarDefinition collar = PetManager.GetPetItemByHash<PetCollarDefinition>(reader.ReadInt32());
		PetTagDefinition badge = PetManager.GetPetItemByHash<PetTagDefinition>(reader.ReadInt32());
		int eyeColor = reader.ReadInt32();
		int collarColor = reader.ReadInt32();
		int detailColor = reader.ReadInt32();
		float scale = reader.ReadSingle();

		return new PetSelection(body, collar, badge, eyeColor, collarColor, detailColor, scale);
	}

	/// <summary>
	/// Attribute names must match those ToXml writes. Each id string goes to PetManager.GetPetItem,
	/// and the constructor swaps any null result for the default.
	/// </summary>
	public static PetSelection FromXml(XElement xe)
	{
		PetBodyDefinition body = PetManager.GetPetItem<PetBodyDefinition>(XDocHelper.GetAttribute(xe, "body"));
		PetCollarDefinition collar = PetManager.GetPetItem<PetCollarDefinition>(XDocHelper.GetAttribute(xe, "collar"));
		PetTagDefinition tag = PetManager.GetPetItem<PetTagDefinition>(XDocHelper.GetAttribute(xe, "tag"));
		int eyeColor = XDocHelper.ParseIntAttribute(xe, "eyeColor");
		int collarColor = XDocHelper.ParseIntAttribute(xe, "collarColor");
		int detailColor = XDocHelper.ParseIntAttribute(xe, "detailColor");
		float scale = XDocHelper.ParseFloatAttribute(xe, "scale");
		
		return new PetSelection(body, collar, tag, eyeColor, collarColor, detailColor, scale);
	}

	public PetBodyDefinition Body;
	public PetCollarDefinition Collar;
	public PetTagDefinition Tag;
	public int EyeColor;
	public int CollarColor;
	public int DetailColor;
	public float Scale;

	public const int DefaultEyeColor = 0;
	public const int DefaultCollarColor = 1;
	public const int DefaultDetailColor = 4;
	public const float DefaultScale = 0.5f;
}
