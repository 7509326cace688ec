/*
 * An asset holding the list of welcome line definitions. It is loaded on first use from the
 * Resources asset "WelcomeMessages" into one static instance, which every static accessor loads if
 * needed. Lines are found by id or by position in the list, and that position is what binary
 * welcome-message saves store. The underscore-prefixed instance methods do the lookups, and the
 * static wrappers make sure the asset is loaded first.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class WelcomeMessageManager : ScriptableObject
{
    /// <summary>
    /// Serializable so entries can be edited as part of the asset.
    /// </summary>
    [Serializable]
    public class LineDefinition
    {
        public string Id;
        public LineParameters ParameterType;

        public enum LineParameters
        {
            None,
        }

        public string GetDefaultText()
        {
            string text = Localization.Get("Welcome_" + Id, true);
            return text;
        }

        /// <summary>
        /// Position in the loaded asset's list, or -1 if this definition is not in it, since
        /// List.IndexOf is used.
        /// </summary>
        public int Index
        {
            get { return GetLineIndex(this); }
        }
    }

    #region Data
    public List<WelcomeMessageManager.LineDefinition> Lines;

    private static WelcomeMessageManager instance;
    #endregion

    #region Functions

    /// <summary>
    /// Out-of-range indexes, including negative ones, return null instead of throwing.
    /// </summary>
    public WelcomeMessageManager.LineDefinition _GetLine(int index)
    {
        if (index < 0 || index >= Lines.Count)
        {
            return null;
        }

        return Lines[index];
    }

    public int _GetLineIndex(WelcomeMessageManager.LineDefinition def)
    {
        return Lines.IndexOf(def);
    }

    /// <summary>
    /// Returns the first line whose id matches exactly, or null if none does.
    /// </summary>
    public WelcomeMessageManager.LineDefinition _GetLine(string id)
    {
        foreach (var line in Lines)
        {
            if (line.Id == id)
            {
                return line;
            }
        }

        return null;
    }

    /// <summary>
    /// Loads the asset ahead of time so the first lookup does not pay for the load.
    /// </summary>
    public static void Preload()
    {
        if (instance == null)
        {
            instance = Resources.Load<WelcomeMessageManager>("WelcomeMessages");
        }
    }

    #endregion

    #region Static

    /// <summary>
    /// Returns the asset's own list, so any change to it affects every later lookup and every saved
    /// index.
    /// </summary>
    public static List<WelcomeMessageManager.LineDefinition> GetLines()
    {
        if (instance == null)
        {
            instance = Resources.Load<WelcomeMessageManager>("WelcomeMessages");
        }

        return instance.Lines;
    }

    public static WelcomeMessageManager.LineDefinition GetLine(int index)
    {
        if (instance == null)
        {
            instance = Resources.Load<WelcomeMessageManager>("WelcomeMessages");
        }
        return instance._GetLine(index);
    }

    public static WelcomeMessageManager.LineDefinition GetLine(string id)
    {
        if (instance == null)
        {
            instance = Resources.Load<WelcomeMessageManager>("WelcomeMessages");
        }
        return instance._GetLine(id);
    }

    private static int GetLineIndex(WelcomeMessageManager.LineDefinition def)
    {
        if (instance == null)
        {
            instance = Resources.Load<WelcomeMessageManager>("WelcomeMessages");
        }
        return instance._GetLineIndex(def);
    }

    public static int LinesCount
    {
        get
        {
            if (instance == null)
            {
                instance = Resources.Load<WelcomeMessageManager>("WelcomeMessages");
            }

            return instance.Lines.Count;
        }
    }

    #endregion
}
