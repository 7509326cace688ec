/*
 * Pairs a resource type with a signed amount, formats it for display and merges amounts of the
 * same type into lists. When asked, ToString can replace the amount with a highlighted "Full"
 * label if the current stage's storage for that type is maxed out.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Lorrevia.Utils;
using Newtonsoft.Json.Linq;
using UnityEngine;

[Serializable]
public struct FarmResource
{
    [SerializeField] private FarmResourceType type;
    [SerializeField] private long amount;

    public FarmResource(FarmResourceType resource = FarmResourceType.Unused, long amount = 0)
    {
        this.type = resource;
        this.amount = amount;
    }

    public FarmResourceType Type
    {
        get { return type; }
        set { type = value; }
    }

    public long Amount
    {
        get { return amount; }
        set { amount = value; }
    }

    public static FarmResource operator *(FarmResource resource, uint value)
    {
        return new FarmResource(resource.type, resource.amount * value);
    }

    public override string ToString()
    {
        StringBuilder sb = new StringBuilder();
        ToString(sb, false, false, false);
        return sb.ToString();
    }

    /// <summary>
    /// With showFullWarning set and a stage instance present, a maxed-out storage for this type
    /// prints the colored localized "Full" label and the type snippet, then returns without the
    /// amount. Otherwise it writes the amount, negated when invertValue is set, with an optional
    /// plus sign and then the type snippet.
    /// </summary>
    public void ToString(StringBuilder sb, bool showPositiveSign = false, bool invertValue = false, bool showFullWarning = false)
    {
        if (showFullWarning && BaseStageScript.HasInstance)
        {
            var farmData = StageScript.Instance.FarmData;
            var resource = farmData.GetResource(type);
            if (resource.IsMaxedOut)
            {
                sb.Append("<color=#FFFF44>");
                sb.Append(Localization.Get("Full", true));
                sb.Append("</color>");
                sb.Append(FarmHelper.GetSnippet(type));
                return;
            }
        }

        sb.AppendNumber(invertValue ? -amount : amount,
            showPositiveSign ? AppendNumberOptions.ShowPlusSign : AppendNumberOptions.None);
        sb.Append(FarmHelper.GetSnippet(type));
    }

    /// <summary>
    /// A non-zero amount is added to the first entry of the same type, which is replaced with a new
    /// struct because list elements are copies. Zero amounts, and types not yet in the list, are
    /// appended as new entries, so one type can appear in several zero entries. Example: adding 3
    /// to an existing entry of 5 of that type leaves one entry of 8.
    /// </summary>
    public static void AddToList(List<FarmResource> list, FarmResource resource)
    {
        if (resource.amount != 0)
        {
            for (int i = 0; i < list.Count; i++)
            {
                if (list[i].type == resource.type)
                {
                    list[i] = new FarmResource(resource.type, list[i].amount + resource.amount);
                    return;
                }
            }
        }

        list.Add(resource);
    }
}
