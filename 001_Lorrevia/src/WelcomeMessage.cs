/*
 * A welcome message is a list of predefined lines, each pointing to a
 * WelcomeMessageManager.LineDefinition. Its text is each line's localized string, joined by
 * newlines. Lines are saved by definition id in JSON and by their one-byte position in the
 * manager's list in binary. On load, lines whose definition cannot be found are dropped.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Lorrevia.Utils;
using Newtonsoft.Json.Linq;
using UnityEngine;

public class WelcomeMessage
{
    public const int MaxLinesCount = 4;

    public const string JSON_LINES = "Lines";

    private List<WelcomeMessageLineData> lines = new List<WelcomeMessageLineData>();

    /// <summary>
    /// Null entries are skipped; the array itself must not be null.
    /// </summary>
    public WelcomeMessage(WelcomeMessageLineData[] lines)
    {
        foreach (WelcomeMessageLineData l in lines)
        {
            if (l == null) continue;
            this.lines.Add(l);
        }
    }

    public WelcomeMessage()
    {
    }

    public List<WelcomeMessageLineData> Lines
    {
        get { return lines; }
    }

    /// <summary>
    /// A message with no lines, for example after every saved line failed to resolve, is not valid.
    /// </summary>
    public bool IsValid
    {
        get { return lines.Count > 0; }
    }

    /// <summary>
    /// Three lines give "a\nb\nc" with no trailing newline; no lines give an empty string.
    /// </summary>
    public string GetText()
    {
        string text = string.Empty;
        for(int i = 0; i < lines.Count; i++)
        {
            text += lines[i].GetText();
            if(i < lines.Count - 1)
            {
                text += "\n";
            }
        }

        return text;
    }

    #region Save load

    /// <summary>
    /// One count byte, then one index byte per line.
    /// </summary>
    public void ToBinary(BinaryWriter writer)
    {
        writer.Write((byte) lines.Count);
        for (int i = 0; i < lines.Count; i++)
        {
            lines[i].ToBinary(writer);
        }
    }

    public static WelcomeMessage FromBinary(BinaryReader reader)
    {
        WelcomeMessage wm = new WelcomeMessage();

        byte lineCount = reader.ReadByte();
        for (int i = 0; i < lineCount; i++)
        {
            WelcomeMessageLineData wmld = WelcomeMessageLineData.FromBinary(reader);
            if (wmld != null)
            {
                wm.lines.Add(wmld);
            }
        }

        return wm;
    }

    public JObject ToJson()
    {
        JObject json = new JObject();
        JArray jlines = new JArray();
        foreach (WelcomeMessageLineData wmld in lines)
        {
            jlines.Add(wmld.ToJson());
        }
        json.Add(JSON_LINES, jlines);

        return json;
    }

    /// <summary>
    /// Missing JSON yields an empty message rather than null, so callers check IsValid.
    /// </summary>
    public static WelcomeMessage FromJson(JObject json)
    {
        WelcomeMessage wm = new WelcomeMessage();
        if (json == null)
        {
            return wm;
        }

        JArray jlines = json.GetValue(JSON_LINES) as JArray;
        if (jlines != null)
        {
            for (int i = 0; i < jlines.Count; i++)
            {
                WelcomeMessageLineData wmld = WelcomeMessageLineData.FromJson(jlines[i] as JObject);
                if (wmld != null)
                {
                    wm.lines.Add(wmld);
                }
            }
        }

        return wm;
    }

    #endregion

    /// <summary>
    /// One line of a welcome message, stored only as a reference to its definition.
    /// </summary>
    public class WelcomeMessageLineData
    {
        public const string JSON_ID = "Id";

        private WelcomeMessageManager.LineDefinition definition;

        public WelcomeMessageLineData(WelcomeMessageManager.LineDefinition definition)
        {
            this.definition = definition;
        }

        private WelcomeMessageLineData()
        {
        }

        #region New

        /// <summary>
        /// Looks up the localization key "Welcome_" plus the definition id.
        /// </summary>
        public string GetText()
        {
            string text = Localization.Get("Welcome_" + definition.Id, true);
            return text;
        }

        #endregion
        #region Save load

        public JObject ToJson()
        {
            JObject json = new JObject();
            json.Add(JSON_ID, definition.Id);
            return json;
        }

        public static WelcomeMessageLineData FromJson(JObject json)
        {
            string id = json.GetAttribute(JSON_ID, string.Empty);
            WelcomeMessageManager.LineDefinition def = WelcomeMessageManager.GetLine(id);
            if (def == null)
            {
                return null;
            }

            return new WelcomeMessageLineData {definition = def};
        }

        /// <summary>
        /// Stores the definition's position in the manager's Lines list. Reordering that list
        /// changes which line old binary saves load.
        /// </summary>
        public void ToBinary(BinaryWriter writer)
        {
            writer.Write((byte) definition.Index);
        }

        /// <summary>
        /// An index outside the manager's list returns null.
        /// </summary>
        public static WelcomeMessageLineData FromBinary(BinaryReader reader)
        {
            int idx = reader.ReadByte();
            WelcomeMessageManager.LineDefinition def = WelcomeMessageManager.GetLine(idx);
            if (def == null)
            {
                return null;
            }

            return new WelcomeMessageLineData {definition = def};
        }

        #endregion
    }
}
