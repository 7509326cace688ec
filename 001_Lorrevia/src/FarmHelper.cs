/*
 * Formatting and lookup helpers for farm UI text: localized failure reasons, money types, sizes,
 * winnings, seasons, durations, resource and shop snippets, ping quality and a packed experience
 * value. Most formatters append to a caller's StringBuilder instead of returning strings.
 * SetLabelText copies a builder into a label only when the text differs. Resource sprite names and
 * snippet keys are built once in the static constructor and then indexed by the resource type's
 * int value.
 */
using Lorrevia.Utils;
using System.Text;
using TMPro;
using UnityEngine;

public static class FarmHelper
{
	public const string MessageColorTag = "<color=#AB1836>";

	/// <summary>
	/// Holds one precomputed name per resource type ("Resource" plus the enum name), so lookups
	/// need no string concatenation.
	/// </summary>
	private static readonly string[] resourceSprites;

	private static readonly string[] resourceSnippets;

	static FarmHelper()
	{
		// The 16 entries cover resource values 0–15; GetSprite and GetSnippet index these arrays
		// directly, so a value of 16 or more throws IndexOutOfRangeException.
		resourceSprites = new string[16];
		resourceSnippets = new string[16];
		for (int i = 0; i < 16; i++)
		{
			resourceSprites[i] = "Resource" + (FarmResourceType)i;
			resourceSnippets[i] = "{" + (FarmResourceType)i + "}";
		}
	}

	public static string Localize(this FailedActionReason value)
	{
		if (value == FailedActionReason.None)
		{
			// None yields null rather than a lookup of a "FailedReasonNone" key.
			return null;
		}
		return Localization.Get("FailedReason" + value, true);
	}

	public static void SetLabelText(this TextMeshProUGUI label, StringBuilder stringBuilder)
	{
		string text = label.text;
		// Lengths and characters are compared first, so an unchanged builder neither allocates a
		// new string nor reassigns the label's text.
		if (stringBuilder.Length == text.Length)
		{
			int length = stringBuilder.Length;
			int index = 0;
			bool unchanged = true;
			while (index < length)
			{
				if (stringBuilder[index] != text[index])
				{
					unchanged = false;
					break;
				}
				index++;
			}
			if (unchanged)
			{
				return;
			}
		}
		label.text = stringBuilder.ToString();
	}

	public static string FormatMoneyType(MoneyTypes moneyType)
	{
		switch (moneyType)
		{
		case MoneyTypes.Bills:
			return Localization.GetSnippet("{Bills}");
		case MoneyTypes.Medals:
			return Localization.GetSnippet("{Medals}");
		case MoneyTypes.Tickets:
			return Localization.GetSnippet("{Tickets}");
		// Coins and any unlisted money type share the coin snippet.
		default:
			return Localization.GetSnippet("{Coins}");
		}
	}

	public static void FormatSize(Int2 size, StringBuilder builder)
	{
		// A size of (3, 4) is written as 3x4.
		builder.AppendNumber(size.x);
		builder.Append('x');
		builder.AppendNumber(size.y);
	}

	public static void FormatWinnings(FarmMoney money, uint xp, StringBuilder builder, bool showPlusIcon = false, bool hideZeroMoney = false)
	{
		bool moneyShown = false;
		// Money is written unless hideZeroMoney is set and the amount is zero. XP is written only
		// when positive, with a space only if money came first. With zero money, hideZeroMoney set
		// and xp 50, only 50 and the XP snippet appear.
		if (!hideZeroMoney || money != FarmMoney.zero)
		{
			money.ToString(builder, showPlusIcon);
			moneyShown = true;
		}
		if (xp > 0L)
		{
			if (moneyShown)
			{
				builder.Append(' ');
			}
			builder.AppendNumber((long)xp, showPlusIcon ? AppendNumberOptions.SignedNumber : AppendNumberOptions.None);
			builder.Append(Localization.GetSnippet("{XP}"));
		}
	}

	public static void FormatSeasons(Season flags, StringBuilder builder)
	{
		// Season is read as flags with bits 1, 2, 4 and 8. Each set bit appends its snippet with
		// no separator, always in spring, summer, fall, winter order.
		if ((0x1 & (uint)flags) != 0)
		{
			builder.Append(Localization.GetSnippet("{Spring}"));
		}
		if ((0x2 & (uint)flags) != 0)
		{
			builder.Append(Localization.GetSnippet("{Summer}"));
		}
		if ((0x4 & (uint)flags) != 0)
		{
			builder.Append(Localization.GetSnippet("{Fall}"));
		}
		if ((0x8 & (uint)flags) != 0)
		{
			builder.Append(Localization.GetSnippet("{Winter}"));
		}
	}

	public static void FormatTime(uint time, StringBuilder builder, bool clockIconBefore = false)
	{
		// Writes at most two adjacent units: days with hours, hours with minutes, or minutes with
		// seconds. Units after the first use the two-argument AppendNumber overload. For 3725
		// seconds, hours 1 and minutes 2 are written, and the remaining 5 seconds are dropped
		// because hours were shown. A time of 0 writes only the clock snippet.
		bool isFirstUnit = true;
		if (clockIconBefore)
		{
			builder.Append(Localization.GetSnippet("{Clock}"));
		}
		uint days = time / 86400;
		if (days > 0L)
		{
			builder.AppendNumber(days);
			builder.Append(Localization.Get("TimeDays"));
			isFirstUnit = false;
		}
		time %= 86400u;
		uint hours = time / 3600u;
		if (hours > 0L)
		{
			if (days > 0L)
			{
				builder.Append(' ');
			}
			if (isFirstUnit)
			{
				builder.AppendNumber(hours);
			}
			else
			{
				builder.AppendNumber(hours, 2, AppendNumberOptions.StartWithComma);
			}
			builder.Append(Localization.Get("TimeHours"));
			isFirstUnit = false;
		}
		// Minutes and seconds are skipped once days were shown, so 90061 seconds writes only 1 day
		// and 1 hour.
		if (days <= 0)
		{
			time %= 3600u;
			uint minutes = time / 60;
			if (minutes > 0L)
			{
				if (hours > 0L)
				{
					builder.Append(' ');
				}
				if (isFirstUnit)
				{
					builder.AppendNumber(minutes);
				}
				else
				{
					builder.AppendNumber(minutes, 2, AppendNumberOptions.StartWithComma);
				}
				builder.Append(Localization.Get("TimeMinutes"));
				isFirstUnit = false;
			}
			// Seconds appear only when there were no hours, so the output never spans three units.
			if (hours <= 0)
			{
				uint seconds = time % 60;
				if (seconds > 0L)
				{
					if (minutes > 0L)
					{
						builder.Append(' ');
					}
					if (isFirstUnit)
					{
						builder.AppendNumber(seconds);
					}
					else
					{
						builder.AppendNumber(seconds, 2, AppendNumberOptions.StartWithComma);
					}
					builder.Append(Localization.Get("TimeSeconds"));
				}
			}
		}
		// The clock snippet is written exactly once, either before or after the units.
		if (!clockIconBefore)
		{
			builder.Append(Localization.GetSnippet("{Clock}"));
		}
	}

	public static void FormatTimeSingle(uint time, StringBuilder builder)
	{
		// Writes only the largest nonzero unit and returns. For example, 3725 seconds gives just 1
		// hour, and 0 falls through to 0 seconds.
		uint days = time / 86400;
		if (days > 0L)
		{
			builder.AppendNumber(days);
			builder.Append(Localization.Get("TimeDays"));
			return;
		}
		time %= 86400u;
		uint hours = time / 3600u;
		if (hours > 0L)
		{
			builder.AppendNumber(hours);
			builder.Append(Localization.Get("TimeHours"));
			return;
		}
		time %= 3600u;
		uint minutes = time / 60;
		if (minutes > 0L)
		{
			builder.AppendNumber(minutes);
			builder.Append(Localization.Get("TimeMinutes"));
		}
		else
		{
			uint seconds = time % 60;
			builder.AppendNumber(seconds);
			builder.Append(Localization.Get("TimeSeconds"));
		}
	}

	public static string GetSprite(this FarmResourceType type)
	{
		return resourceSprites[(int)type];
	}

	public static string GetSnippet(this FarmResourceType type)
	{
		return Localization.GetSnippet(resourceSnippets[(int)type]);
	}

	public static string GetSnippet(ShopItemType shopItemType)
	{
		switch (shopItemType)
		{
		case ShopItemType.Animal:
			return Localization.GetSnippet("{Animal}");
		case ShopItemType.Building:
			return Localization.GetSnippet("{Building}");
		case ShopItemType.Crop:
			return Localization.GetSnippet("{Crop}");
		case ShopItemType.Pond:
			return Localization.GetSnippet("{Pond}");
		case ShopItemType.Tree:
			return Localization.GetSnippet("{Tree}");
		// House items share the Building snippet.
		case ShopItemType.House:
			return Localization.GetSnippet("{Building}");
		case ShopItemType.Road:
			return Localization.GetSnippet("{Road}");
		case ShopItemType.Flower:
			return Localization.GetSnippet("{FlowerCat}");
		default:
			return Localization.GetSnippet("{Decoration}");
		}
	}

	public static string GetSnippet(HouseShopCategory houseCategory)
	{
		switch (houseCategory)
		{
		case HouseShopCategory.Accessories:
			return Localization.GetSnippet("{HouseAccessory}");
		case HouseShopCategory.Appliances:
			return Localization.GetSnippet("{HouseAppliance}");
		case HouseShopCategory.Decoration:
			return Localization.GetSnippet("{HouseDecoration}");
		case HouseShopCategory.Doors:
			return Localization.GetSnippet("{HouseDoor}");
		case HouseShopCategory.Floors:
			return Localization.GetSnippet("{HouseFloor}");
		case HouseShopCategory.Furniture:
			return Localization.GetSnippet("{HouseFurniture}");
		case HouseShopCategory.Storage:
			return Localization.GetSnippet("{HouseStorage}");
		case HouseShopCategory.Walls:
			return Localization.GetSnippet("{HouseWalls}");
		case HouseShopCategory.Tools:
			return Localization.GetSnippet("{HouseTool}");
		default:
			// Unlisted categories fall back to the door snippet.
			return Localization.GetSnippet("{HouseDoor}");
		}
	}

	public static string GetSnippet(HouseMaterialType materialType)
	{
		switch (materialType)
		{
		case HouseMaterialType.Door:
			return Localization.GetSnippet("{HouseDoor}");
		case HouseMaterialType.Floor:
			return Localization.GetSnippet("{HouseFloor}");
		default:
			return Localization.GetSnippet("{HouseWall}");
		}
	}

	public static string GetSnippet(HouseItemType shopItemType)
	{
		return Localization.GetSnippet("{Decoration}");
	}

	public static int EncodeExperience(uint level, float progress)
	{
		// The level, cast to short, fills the low 16 bits, and progress scaled to 0–255 goes into
		// bits 16–23. Level 12 with progress 0.5 gives 12 + (128 << 16) = 8388620. It round-trips
		// only for levels below 32768 and progress from 0 to 1.
		return (short)level + (Mathf.RoundToInt(progress * 255f) << 16);
	}

	public static void DecodeExperience(int value, out uint level, out float progress)
	{
		level = (uint)((ushort)value);
		// Masking with 0xFF0000 keeps only the progress byte. 8388620 decodes to level 12 and 128
		// / 255, about 0.502.
		progress = (float)((value & 0xFF0000) >> 16) / 255f;
	}

	public static string GetPingSnippet(int pingV)
	{
		// A ping up to 75 counts as good, 76 to 200 as medium and above 200 as bad.
		string text = ((pingV <= 75) ? "{PingGood}" : ((pingV > 200) ? "{PingBad}" : "{PingMedium}"));
		return Localization.GetSnippet(text);
	}
}
