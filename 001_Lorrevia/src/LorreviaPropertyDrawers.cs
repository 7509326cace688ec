/*
 * PropertyAttribute subclasses that tag serialized fields for inspector drawing. AssetBundleId,
 * SpriteId and TimeUnits carry no data and only mark fields.
 */
using System.Collections.Generic;
using UnityEngine;

public class AssetBundleIdAttribute : PropertyAttribute
{
}

public class EnumCheckboxAttribute : PropertyAttribute
{
    public float textureSize;

    public int startIndex;

    public string[] textures;

    public EnumCheckboxAttribute()
    {
        // The parameterless form gives an empty texture array rather than null.
        textures = new string[0];
    }

    public EnumCheckboxAttribute(float _textureSize, string[] _textures, int _startIndex = 0)
    {
        textureSize = _textureSize;
        textures = _textures;
        startIndex = _startIndex;
    }
}

public class FlagEnumCheckboxAttribute : PropertyAttribute
{
    public float textureSize;

    public int startIndex;

    public string[] textures;

	public List<int> ignored;

    public FlagEnumCheckboxAttribute()
    {
        textures = new string[0];
    }

    public FlagEnumCheckboxAttribute(float _textureSize, string[] _textures, int[] _ignored, int _startIndex = 0)
    {
        textureSize = _textureSize;
        textures = _textures;
        startIndex = _startIndex;
		// The ignored values are copied into a new list. The parameterless constructor leaves
		// ignored null, so readers must handle that case.
		ignored = new List<int>();
		for (int i = 0; i < _ignored.Length; i++)
		{
			ignored.Add(_ignored[i]);
		}
    }
}

public class SeasonAttribute : FlagEnumCheckboxAttribute
{
    private const string p = "Assets/Scripts/Helpers/Editor/EditorIcons/";

    /// <summary>
    /// Season checkboxes use 20-unit icons with one texture per season, ignored values 0 and 5, and
    /// a start index of 1.
    /// </summary>
    public SeasonAttribute()
        : base(20f, new string[4]
        {
            "Assets/Scripts/Helpers/Editor/EditorIcons/spring_icon.png",
            "Assets/Scripts/Helpers/Editor/EditorIcons/summer_icon.png",
            "Assets/Scripts/Helpers/Editor/EditorIcons/fall_icon.png",
            "Assets/Scripts/Helpers/Editor/EditorIcons/winter_icon.png"
        }, new int[2] { 0, 5 }, 1)
    {
    }
}

public class SpriteIdAttribute : PropertyAttribute
{
}

public class TimeUnitsAttribute : PropertyAttribute
{
}
