/// <summary>
/// Holds a character's body type, scale, and skin, hair and eye colour indices. The default
/// constructor sets female, scale 0.5 and colours 1, 7 and 6, and the copy constructor copies every
/// field.
/// </summary>
public class CharacterFeatures
{
	public BodyTypes BodyType;

	private const int DefaultSkinColor = 1;

	private const int DefaultHairColor = 7;

	private const int DefaultEyeColor = 6;

	public float Scale = 0.5f;

	public int SkinColor;

	public int HairColor;

	public int EyeColor;

	public CharacterFeatures()
	{
		BodyType = BodyTypes.Female;
		Scale = 0.5f;
		SkinColor = 1;
		HairColor = 7;
		EyeColor = 6;
	}

	public CharacterFeatures(CharacterFeatures other)
	{
		BodyType = other.BodyType;
		Scale = other.Scale;
		SkinColor = other.SkinColor;
		HairColor = other.HairColor;
		EyeColor = other.EyeColor;
	}
}
