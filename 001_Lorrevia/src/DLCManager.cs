/*
 * Keeps a static list of enabled DLC assets loaded from Resources and sorted by SortIndex. It
 * looks entries up by enum value, DlcId or FullId, and loads a DLC's texture by its asset name.
 * The list stays empty until RefreshCollection runs, so lookups before then return None or null.
 */
using System.Collections.Generic;
using UnityEngine;

public static class DLCManager
{
	public const string DLC_BASE = "DLC/DLC/";

	public const string DLC_TEXTURES = "DLC/Textures/";

	private static List<DLC> dlcList = new List<DLC>();

	public static List<DLC> DLCList
	{
		get
		{
			return dlcList;
		}
	}

	public static GameDLCs ParseDLC(string text)
	{
		// The first DLC whose DlcId matches wins; unknown text gives GameDLCs.None.
		foreach (DLC dlc in dlcList)
		{
			if (dlc.DlcId == text)
			{
				return dlc.Dlc;
			}
		}
		return GameDLCs.None;
	}

	public static DLC GetDLC(GameDLCs dlc)
	{
		int num = dlcList.Count;
		for (int i = 0; i < num; i++)
		{
			DLC dLC = dlcList[i];
			if (dLC.Dlc == dlc)
			{
				return dLC;
			}
		}
		return null;
	}

	public static DLC GetDLC(string id)
	{
		int num = dlcList.Count;
		for (int i = 0; i < num; i++)
		{
			DLC dLC = dlcList[i];
			if (dLC.FullId == id)
			{
				return dLC;
			}
		}
		return null;
	}

	public static Texture GetTexture(DLC def)
	{
		if (def == null)
		{
			return null;
		}
		// The texture path uses the asset's name, not its Id, so texture files must be named after
		// the DLC assets.
		string text = "DLC/Textures/" + def.name;
		Texture texture = Resources.Load<Texture>(text);
		if (texture == null)
		{
			Debug.Log("DLC Texture not found: " + text);
		}
		return texture;
	}

	public static void RefreshCollection()
	{
		// Clearing first keeps repeated refreshes from adding the same assets twice.
		dlcList.Clear();
		LoadItems();
	}

	private static void LoadItems()
	{
		string path = "DLC/DLC/";
		DLC[] array = Resources.LoadAll<DLC>(path);
		foreach (DLC dLC in array)
		{
			if (dLC.IsEnabled)
			{
				dlcList.Add(dLC);
			}
		}
		dlcList.Sort((DLC x, DLC y) => x.SortIndex.CompareTo(y.SortIndex));
	}
}
