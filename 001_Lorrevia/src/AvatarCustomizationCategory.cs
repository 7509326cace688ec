/// <summary>
/// Avatar customization categories, Body 0 to Emote 5, then Count 6.
/// </summary>
public enum AvatarCustomizationCategory
{
	Body,
	Head,
	Hair,
	Glasses,
	Backpack,
	Emote,
	Count
}
