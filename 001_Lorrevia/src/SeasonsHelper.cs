/// <summary>
/// Counts the seasons set in a Season flag value and steps through the Spring, Summer, Fall, Winter
/// cycle in both directions. Winter, combined flags and any unlisted value go through the default
/// case, so NextSeason returns Spring and PrevSeason returns Fall.
/// </summary>
public static class SeasonsHelper
{
	public static int NumberOfSeasons(this Season season)
	{
		int num = 0;
		if ((season & Season.Fall) != 0)
		{
			num++;
		}
		if ((season & Season.Winter) != 0)
		{
			num++;
		}
		if ((season & Season.Spring) != 0)
		{
			num++;
		}
		if ((season & Season.Summer) != 0)
		{
			num++;
		}
		return num;
	}

	public static Season NextSeason(Season season)
	{
		switch (season)
		{
		case Season.Spring:
			return Season.Summer;
		case Season.Summer:
			return Season.Fall;
		case Season.Fall:
			return Season.Winter;
		default:
			return Season.Spring;
		}
	}

	public static Season PrevSeason(Season season)
	{
		switch (season)
		{
		case Season.Spring:
			return Season.Winter;
		case Season.Summer:
			return Season.Spring;
		case Season.Fall:
			return Season.Summer;
		default:
			return Season.Fall;
		}
	}
}
