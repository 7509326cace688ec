using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

/// <summary>
/// The game's text table, read from the Resources text asset "Localization": tab-separated, the
/// first line names the languages ("KEY", then one column per language, English first), every
/// other line is a key and its text per language ("\n" in a cell is a line break). Texts may hold
/// {Tokens}: a sprite alias becomes a TextMesh Pro sprite tag, a snippet alias becomes its text.
/// </summary>
public static class Localization
{
	const string TablePath = "Localization";
	const string DefaultLanguage = "English";

	static bool loaded;
	static string[] languages;
	static Dictionary<string, string[]> table;
	static int column;

	static readonly Dictionary<string, string> spriteAliases = new Dictionary<string, string>();
	static readonly Dictionary<string, string> snippetAliases = new Dictionary<string, string>();

	/// <summary>Raised after the language changes and on RefreshWidgets, so labels fetch their text again.</summary>
	public static event Action onLocalize;

	/// <summary>The languages of the table, in its column order; null when the table is missing.</summary>
	public static string[] knownLanguages
	{
		get
		{
			Load();
			return languages;
		}
	}

	/// <summary>The current language. Setting one of knownLanguages switches to that column and raises onLocalize.</summary>
	public static string language
	{
		get
		{
			Load();
			return languages != null ? languages[column] : DefaultLanguage;
		}
		set
		{
			Load();
			int index = languages != null ? Array.IndexOf(languages, value) : -1;
			if (index < 0)
			{
				Debug.LogWarning("Localization: unknown language \"" + value + "\"");
				return;
			}
			column = index;
			RefreshWidgets();
		}
	}

	/// <summary>True for a right-to-left language (one written in Arabic script).</summary>
	public static bool IsRTL
	{
		get { return ArabicScript(language); }
	}

	static bool ArabicScript(string text)
	{
		foreach (char c in text)
		{
			if ((c >= '\u0600' && c <= '\u06FF') || (c >= '\uFB50' && c <= '\uFEFF'))
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// The text of key in the current language (English where that language has none), with its
	/// tokens replaced; the key itself when the table does not hold it. The table already falls
	/// back to English, so fallbackEn changes nothing.
	/// </summary>
	public static string Get(string key, bool fallbackEn = false)
	{
		string text = Lookup(key);
		return ReplaceTags(text ?? key, false);
	}

	/// <summary>
	/// Replaces the tokens of text: aliases, then tokens that name a table key with that key's text
	/// (as Get gives it). Other tokens stay.
	/// </summary>
	public static string GetTags(string text, bool fallbackEn)
	{
		return ReplaceTags(text, true);
	}

	/// <summary>The sprite or text that a {Token} alias stands for; empty when there is none.</summary>
	public static string GetSnippet(string token)
	{
		string value;
		return TryGetAlias(token, out value) ? value : string.Empty;
	}

	/// <summary>The TextMesh Pro tag that shows the named sprite inline.</summary>
	public static string GetSpriteText(string spriteName)
	{
		return "<sprite name=\"" + spriteName + "\">";
	}

	/// <summary>Makes token (e.g. "{Coins}") show the named sprite.</summary>
	public static void SetSpriteAlias(string token, string spriteName)
	{
		snippetAliases.Remove(token);
		spriteAliases[token] = spriteName;
	}

	/// <summary>Makes token show the given text (e.g. the sprite of a bound key).</summary>
	public static void SetSnippetAlias(string token, string text)
	{
		spriteAliases.Remove(token);
		snippetAliases[token] = text;
	}

	public static void RefreshWidgets()
	{
		if (onLocalize != null)
		{
			onLocalize();
		}
	}

	static bool TryGetAlias(string token, out string value)
	{
		if (token != null && spriteAliases.TryGetValue(token, out value))
		{
			value = GetSpriteText(value);
			return true;
		}
		value = null;
		return token != null && snippetAliases.TryGetValue(token, out value);
	}

	static string Lookup(string key)
	{
		Load();
		string[] row;
		if (key == null || table == null || !table.TryGetValue(key, out row))
		{
			return null;
		}
		string text = row[column];
		return string.IsNullOrEmpty(text) ? null : text;
	}

	static string ReplaceTags(string text, bool keys)
	{
		if (string.IsNullOrEmpty(text) || text.IndexOf('{') < 0)
		{
			return text;
		}
		var sb = new StringBuilder(text.Length);
		int i = 0;
		while (i < text.Length)
		{
			int open = text.IndexOf('{', i);
			int close = open < 0 ? -1 : text.IndexOf('}', open);
			if (close < 0)
			{
				sb.Append(text, i, text.Length - i);
				break;
			}
			sb.Append(text, i, open - i);
			string token = text.Substring(open, close - open + 1);
			string value;
			if (!TryGetAlias(token, out value))
			{
				value = keys ? Lookup(token.Substring(1, token.Length - 2)) ?? token : token;
			}
			sb.Append(value);
			i = close + 1;
		}
		return sb.ToString();
	}

	static void Load()
	{
		if (loaded)
		{
			return;
		}
		loaded = true;
		TextAsset asset = Resources.Load<TextAsset>(TablePath);
		if (asset == null)
		{
			Debug.LogError("Localization: no \"" + TablePath + "\" table in Resources");
			return;
		}
		string[] lines = asset.text.Replace("\r\n", "\n").Split('\n');
		string[] header = lines[0].Split('\t');
		languages = new string[header.Length - 1];
		Array.Copy(header, 1, languages, 0, languages.Length);
		column = Math.Max(0, Array.IndexOf(languages, DefaultLanguage));
		table = new Dictionary<string, string[]>();
		for (int i = 1; i < lines.Length; i++)
		{
			string[] cells = lines[i].Split('\t');
			if (cells[0].Length == 0)
			{
				continue;
			}
			// An empty cell takes the English text; a language written in Arabic script is reshaped for display.
			string[] row = new string[languages.Length];
			for (int c = 0; c < row.Length; c++)
			{
				string text = c + 1 < cells.Length ? cells[c + 1].Replace("\\n", "\n") : "";
				if (text.Length == 0)
				{
					row[c] = row[0];
				}
				else if (ArabicScript(languages[c]))
				{
					row[c] = ArabicSupport.ArabicFixer.Fix(text);
				}
				else
				{
					row[c] = text;
				}
			}
			table[cells[0]] = row;
		}
	}
}
