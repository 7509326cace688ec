/*
 * Keeps a serialized list of name/sprite pairs plus a dictionary built from it for lookup by name,
 * with one instance loaded from Resources on first access. OnEnable rebuilds the dictionary, and
 * Refresh calls it again after the list changes.
 */
using System.Collections.Generic;
using UnityEngine;

public class SpriteLibrary : ScriptableObject
{
	private static SpriteLibrary instance;
	private Dictionary<string, Sprite> Sprites = new Dictionary<string, Sprite>();

	public Dictionary<string, Sprite> SpriteDictionary {
		get {
			return Sprites;
		}
	}

	public List<SpriteData> SpriteList;

	public static SpriteLibrary Instance {
		get {
			if (instance == null)
				instance = Resources.Load<SpriteLibrary>("SpriteLibrary");
			return instance;
		}
	}

	public static void Refresh()
	{
		Instance.RefreshSpriteList();
	}

	public void RefreshSpriteList()
	{
		OnEnable();
	}

	public static Sprite GetSprite(string name)
	{
		Sprite result;
		// A name that is absent leaves result at null, so GetSprite returns null.
		Instance.Sprites.TryGetValue(name, out result);
		return result;
	}

	public bool HasSprite(Sprite sprite, out int index)
	{
		for (int i = 0; i < SpriteList.Count; i++)
		{
			if (SpriteList[i].Sprite == sprite)
			{
				index = i;
				return true;
			}
		}
		index = -1;
		return false;
	}

	/// <summary>
	/// Replaces the entry with the same name in place, otherwise appends. With names a and b,
	/// adding b overwrites index 1 and adding c appends at index 2.
	/// </summary>
	public int AddSprite(Sprite sprite, string name)
	{
		var newSprite = new SpriteData();
		newSprite.Name = name;
		newSprite.Sprite = sprite;

		bool replaced = false;
		int index = 0;

		for (int i = 0; i < SpriteList.Count; i++)
		{
			if (SpriteList[i].Name == newSprite.Name)
			{
				SpriteList[i] = newSprite;
				replaced = true;
				index = i;
				break;
			}
		}

		if (!replaced)
		{
			index = SpriteList.Count;
			SpriteList.Add(newSprite);
		}

		SpriteDictionary[name] = sprite;

		return index;
	}

	[System.Serializable]
	public struct SpriteData
	{
		public string Name;
		public Sprite Sprite;
	}

	void OnEnable()
	{
		if (SpriteList == null)
			return;
		
		Sprites.Clear();
		// When names repeat, the later list entry wins in the dictionary.
		foreach (var sprite in SpriteList)
			Sprites[sprite.Name] = sprite.Sprite;
	}
}
