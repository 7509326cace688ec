/*
 * Tracks how much of one resource the farm holds against a capacity. The decrease methods stop at
 * zero, and IncreaseAmount and DecreaseMaxValue keep the amount at or below the capacity.
 * Resource, amount and capacity can be saved as JSON or binary, and the static readers build
 * instances through the private parameterless constructor. An implicit conversion lets a storage
 * be used directly as its long amount.
 */
using System;
using System.IO;
using Lorrevia.Utils;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.Serialization;

public class FarmResourceStorage
{
    public const string JSON_RESOURCE = "Resource";
    public const string JSON_AMOUNT = "Amount";
    public const string JSON_MAX = "Max";

    #region Serialization

    public JObject ToJson()
    {
        JObject json = new JObject();
        json.Add(JSON_RESOURCE, (int) resource);
        json.Add(JSON_AMOUNT, amount);
        json.Add(JSON_MAX, maxValue);
        return json;
    }

    /// <summary>
    /// Writes the resource as a single byte, then amount and capacity as Int64 values; FromBinary
    /// reads them in the same order, so resource type values must fit in a byte.
    /// </summary>
    public void ToBinary(BinaryWriter writer)
    {
        writer.Write((byte)resource);
        writer.Write(amount);
        writer.Write(maxValue);
    }

    public static FarmResourceStorage FromBinary(BinaryReader reader)
    {
        return new FarmResourceStorage()
        {
            resource = (FarmResourceType) reader.ReadByte(),
            amount = reader.ReadInt64(),
            maxValue = reader.ReadInt64()
        };
    }

    public static FarmResourceStorage FromJson(JObject json)
    {
        return new FarmResourceStorage()
        {
            resource = (FarmResourceType) JsonHelper.ParseIntAttribute(json, JSON_RESOURCE),
            amount = JsonHelper.ParseLongAttribute(json, JSON_AMOUNT),
            maxValue = JsonHelper.ParseLongAttribute(json, JSON_MAX)
        };
    }

    public static implicit operator long(FarmResourceStorage value)
    {
        return value.Amount;
    }

    #endregion

    private FarmResourceType resource;
    private long amount;
    private long maxValue;

    public FarmResourceStorage(FarmResourceType resource, long amount, long maxValue)
    {
        this.resource = resource;
        this.amount = amount;
        this.maxValue = maxValue;
    }

    private FarmResourceStorage()
    {
    }

    public FarmResourceType Resource => resource;

    public long Amount => amount;

    public long MaxValue => maxValue;

    /// <summary>
    /// The fraction of capacity that is filled, e.g. 25 of 100 gives 0.25.
    /// </summary>
    public float Progress => (float) amount / maxValue;

    public bool IsMaxedOut => amount >= maxValue;

    public void IncreaseMaxValue(long amount)
    {
        maxValue += amount;
    }

    /// <summary>
    /// Capacity stops at zero, and amount is cut down to the new capacity: amount 80 with capacity
    /// 100, decreased by 30, leaves both capacity and amount at 70.
    /// </summary>
    public void DecreaseMaxValue(long amount)
    {
        if (maxValue < amount)
        {
            maxValue = 0;
        }
        else
        {
            maxValue -= amount;
        }

        this.amount = Math.Min(this.amount, maxValue);
    }

    /// <summary>
    /// The sum is capped at capacity, so 80 plus 50 with capacity 100 gives 100.
    /// </summary>
    public void IncreaseAmount(long amount)
    {
        this.amount = Math.Min(this.amount + amount, maxValue);
    }

    /// <summary>
    /// Removing more than is held sets amount to 0 instead of letting it go negative.
    /// </summary>
    public void DecreaseAmount(long amount)
    {
        if (this.amount < amount)
        {
            this.amount = 0;
        }
        else
        {
            this.amount -= amount;
        }
    }
}
