/*
 * Holds an amount in four currencies (coins, bills, medals, tickets) as separate signed 64-bit
 * counts and handles their arithmetic, purchase checks, storage and display text. Purchases go
 * through CanBuy, which checks each currency on its own, and through TryBuy, which subtracts only
 * after that check passes. The four values can be saved as JSON, as a binary form led by a flag
 * byte, or as XML attributes. Each writer leaves out currencies that are zero, so every reader has
 * to treat a missing value as zero. ToStringPretty shortens a number using a thousands-group
 * suffix, and ToString joins the non-zero currencies with localized snippets. A separate packed
 * int form stores one currency as 24 bits of digits plus an 8-bit count of thousands groups.
 */
using System;
using System.IO;
using System.Text;
using Lorrevia.Utils;
using Newtonsoft.Json.Linq;
using UnityEngine;
using System.Xml.Linq;

/// <summary>
/// As a value type, assignment copies all four counts, so Set and TryBuy change only the copy they
/// are called on.
/// </summary>
[Serializable]
public struct FarmMoney : IComparable<FarmMoney>
{
    /// <summary>
    /// These keys are shared by the JSON and XML forms; the binary form marks its fields with flag
    /// bits instead.
    /// </summary>
    public const string JSON_COINS = "Coins";
    public const string JSON_BILLS = "Bills";
    public const string JSON_MEDALS = "Medals";
    public const string JSON_TICKETS = "Tickets";

    [SerializeField] private long coins;

    [SerializeField] private long bills;

    [SerializeField] private long medals;

    [SerializeField] private long tickets;

    /// <summary>
    /// All four counts are zero, which is the same as default(FarmMoney).
    /// </summary>
    public static readonly FarmMoney zero = new FarmMoney();

    public FarmMoney(long coins = 0, long bills = 0, long medals = 0, long tickets = 0)
    {
        this.coins = coins;
        this.bills = bills;
        this.medals = medals;
        this.tickets = tickets;
    }

    public FarmMoney(uint coins, uint bills = 0, uint medals = 0, uint tickets = 0)
    {
        this.coins = coins;
        this.bills = bills;
        this.medals = medals;
        this.tickets = tickets;
    }

    /// <summary>
    /// Starts from all zeros and fills only the chosen currency; a type outside the four cases
    /// leaves every count at zero.
    /// </summary>
    public FarmMoney(MoneyTypes type, long value)
    {
        coins = bills = medals = tickets = 0;
        Set(type, value);
    }

    public long Coins => coins;

    public long Bills => bills;

    public long Medals => medals;

    public long Tickets => tickets;

    /// <summary>
    /// Only the matching field changes; a type outside the four cases is ignored.
    /// </summary>
    public void Set(MoneyTypes type, long value)
    {
        switch (type)
        {
            case MoneyTypes.Coins:
                coins = value;
                break;
            case MoneyTypes.Bills:
                bills = value;
                break;
            case MoneyTypes.Medals:
                medals = value;
                break;
            case MoneyTypes.Tickets:
                tickets = value;
                break;
        }
    }

    /// <summary>
    /// Any type not in the four cases reads as 0.
    /// </summary>
    public long Get(MoneyTypes type)
    {
        switch (type)
        {
            case MoneyTypes.Bills:
                return bills;
            case MoneyTypes.Medals:
                return medals;
            case MoneyTypes.Coins:
                return coins;
            case MoneyTypes.Tickets:
                return tickets;
            default:
                return 0;
        }
    }

    /// <summary>
    /// Each currency is compared on its own, so a large coin balance never makes up for missing
    /// tickets; this is unlike the ordering CompareTo uses.
    /// </summary>
    public bool CanBuy(FarmMoney money)
    {
        return coins >= money.coins
               && bills >= money.bills
               && medals >= money.medals
               && tickets >= money.tickets;
    }

    /// <summary>
    /// Divides each balance by each non-zero price and keeps the smallest result. Example: a
    /// balance of 250 coins and 7 bills against a price of 100 coins and 2 bills gives min(2, 3) =
    /// 2. Currencies priced at zero are skipped, and if every price is zero the max stays at
    /// long.MaxValue and 0 is returned.
    /// </summary>
    public long HowManyCanBuy(FarmMoney money)
    {
        long max = long.MaxValue;
        if (money.coins > 0)
            max = Math.Min(max, coins / money.coins);
        if (money.bills > 0)
            max = Math.Min(max, bills / money.bills);
        if (money.medals > 0)
            max = Math.Min(max, medals / money.medals);
        if (money.tickets > 0)
            max = Math.Min(max, tickets / money.tickets);
        return max == long.MaxValue ? 0 : max;
    }

    /// <summary>
    /// Subtracts only after CanBuy passes, so either all four counts go down or none do.
    /// </summary>
    public bool TryBuy(FarmMoney money)
    {
        if (!CanBuy(money))
        {
            return false;
        }

        coins -= money.coins;
        bills -= money.bills;
        medals -= money.medals;
        tickets -= money.tickets;
        return true;
    }

    #region Serialization

    /// <summary>
    /// Zero counts are left out, so an all-zero amount gives an empty object.
    /// </summary>
    public JObject ToJson()
    {
        JObject json = new JObject();
        if (coins != 0)
            json.Add(JSON_COINS, coins);
        if (bills != 0)
            json.Add(JSON_BILLS, bills);
        if (medals != 0)
            json.Add(JSON_MEDALS, medals);
        if (tickets != 0)
            json.Add(JSON_TICKETS, tickets);
        return json;
    }

    /// <summary>
    /// Writes one flag byte, with bit 0 for coins up to bit 3 for tickets, then one Int64 for each
    /// set bit in that order. Example: 0 coins and 5 bills write flags 2 and then a single long 5,
    /// nine bytes in all.
    /// </summary>
    public void ToBinary(BinaryWriter writer)
    {
        byte flags = (byte) ((coins != 0 ? 1 << 0 : 0)
                             | (bills != 0 ? 1 << 1 : 0)
                             | (medals != 0 ? 1 << 2 : 0)
                             |(tickets != 0 ? 1 << 3 : 0));
        
        writer.Write(flags);
        if (coins != 0)
            writer.Write(coins);
        if (bills != 0)
            writer.Write(bills);
        if (medals != 0)
            writer.Write(medals);
        if (tickets != 0)
            writer.Write(tickets);
    }

    public static FarmMoney FromJson(JObject json)
    {
        FarmMoney money = new FarmMoney();
        money.coins = JsonHelper.ParseLongAttribute(json, JSON_COINS);
        money.bills = JsonHelper.ParseLongAttribute(json, JSON_BILLS);
        money.medals = JsonHelper.ParseLongAttribute(json, JSON_MEDALS);
        money.tickets = JsonHelper.ParseLongAttribute(json, JSON_TICKETS);
        return money;
    }

    /// <summary>
    /// Reads the fields in the same bit order that ToBinary writes them; a currency whose bit is
    /// clear stays at zero.
    /// </summary>
    public static FarmMoney FromBinary(BinaryReader reader)
    {
        FarmMoney money = new FarmMoney();
        byte flags = reader.ReadByte();
        if ((flags & (1 << 0)) != 0)
            money.coins = reader.ReadInt64();
        if ((flags & (1 << 1)) != 0)
            money.bills = reader.ReadInt64();
        if ((flags & (1 << 2)) != 0)
            money.medals = reader.ReadInt64();
        if ((flags & (1 << 3)) != 0)
            money.tickets = reader.ReadInt64();
        return money;
    }
    
    /// <summary>
    /// Adds attributes to the given element under the JSON key names, again skipping zero counts.
    /// </summary>
    public void ToXml(XElement xe)
    {
        if (coins != 0)
            xe.SetLongAttribute(JSON_COINS, coins);
        if(bills != 0)
            xe.SetLongAttribute(JSON_BILLS, bills);
        if(medals != 0)
            xe.SetLongAttribute(JSON_MEDALS, medals);
        if(tickets != 0)
            xe.SetLongAttribute(JSON_TICKETS, tickets);
    }

    public static FarmMoney FromXml(XElement xe)
    {
        FarmMoney money = new FarmMoney();
        money.coins = xe.ParseLongAttribute(JSON_COINS);
        money.bills = xe.ParseLongAttribute(JSON_BILLS);
        money.medals = xe.ParseLongAttribute(JSON_MEDALS);
        money.tickets = xe.ParseLongAttribute(JSON_TICKETS);
        return money;
    }

    #endregion
    
    public override string ToString()
    {
        StringBuilder sb= new StringBuilder();
        ToString(sb);
        return sb.ToString();
    }

    /// <summary>
    /// Packs the chosen currency with the private ToReducedInt below; FromReducedInt unpacks it.
    /// </summary>
    public int ToReducedInt(MoneyTypes moneyType)
    {
        return ToReducedInt(Get(moneyType));
    }
    
    /// <summary>
    /// The low 24 bits hold the number and the top 8 bits hold a count of thousands groups.
    /// Example: 5 with places 2 is 5 * 10^6 = 5,000,000. The product is worked out in long.
    /// </summary>
    public static long FromReducedInt(int value)
    {
        int number = value & ((1 << 24) - 1);
        byte places = (byte)(value >> 24);
        long power = (long) Math.Round(Math.Pow(10, 3 * places));
        long raw = (number * power);
        return raw;
    }

    /// <summary>
    /// Finds the largest thousands group the number reaches, keeps the digits above that group and
    /// stores the group count in the top byte. Example: for 1,234,567 the loop stops at index 2
    /// (10^9 is the first power above it), steps back to 1, divides by 1000 to keep 1234 and
    /// returns 1234 + (1 &lt;&lt; 24). FromReducedInt turns that back into 1,234,000, so the lower
    /// groups are lost.
    /// </summary>
    private int ToReducedInt(long number)
    {
        // The sign is removed before the search and put back on the quotient afterwards.
        bool negativeValue = false;
        if (number < 0)
        {
            negativeValue = true;
            number = -number;
        }
        int index = 0;
        for (; index < 6; index++)
        {
            // Powers are worked out in long, so 10^12 and above stay exact.
            long power = (long) Math.Round(Math.Pow(10, 3*(index+1)));
            if (number < power)
            {
                break;
            }
        }

        // The loop stops one group past the one the number reaches, so the index is stepped back;
        // numbers under 1000 stay at group 0 and are stored as they are.
        if (index > 0)
        {
            index--;
        }

        long pow = (long) Math.Round(Math.Pow(10, 3 * index));
        int reducedValue = (int) (number / pow);
        if (negativeValue)
        {
            reducedValue *= -1;
        }
        return reducedValue + ((byte)index << 24);
    }
    
    public static string ToStringPretty(long number, bool showPlusIcon = false)
    {
        StringBuilder sb = new StringBuilder();
        ToStringPretty(number, sb, showPlusIcon);
        return sb.ToString();
    }

    /// <summary>
    /// Writes a sign, then the number scaled to its thousands group with up to two decimals, then a
    /// suffix letter K, M, B, T or Q.
    /// </summary>
    public static void ToStringPretty(long number, StringBuilder sb, bool showPlusIcon)
    {
        // A negative number always gets '-', a positive one gets '+' only when showPlusIcon is
        // set, and zero gets neither.
        if (number < 0L)
        {
            sb.Append('-');
            number = -number;
        }
        else if (number > 0 && showPlusIcon)
        {
            sb.Append('+');
        }
    
        // Picks the first group where the number plus one unit of that group stays below the next
        // group's power. Example: 1500 fails at index 0 (1501 is not below 1000) and stops at
        // index 1 (2500 is below 10^6).
        int index = 0;
        for (; index < 6; index++)
        {
            var nextPower = (long)Math.Round((float)Math.Pow(10, 3 * (index + 1)));
            var power = (long)Math.Round((float)Math.Pow(10, 3 * index));
            if (number + power < nextPower)
            {
                break;
            }
        }

        char? letter = null;
        var pover = (long)Math.Round((float)Math.Pow(10, 3 * index));
        // Index 6 is reached only when the loop never breaks, and then the default branch uses the
        // lowercase letter 'a'.
        switch (index)
        {
            case 0:
                break;
            case 1:
                letter = 'K';
                break;
            case 2:
                letter = 'M';
                break;
            case 3:
                letter = 'B';
                break;
            case 4:
                letter = 'T';
                break;
            case 5:
                letter = 'Q';
                break;
            default:
                letter = (char)('a' + index - 6);
                break;
        }
        // For 1500 this is 1500 / 1000 = 1.5, which is then written with the K suffix.
        var fraction = ((float) number / pover);

        int decimalPlaces;
        if (index == 0)
            decimalPlaces = 0;
        else if (fraction >= 100)
            decimalPlaces = 1;
        else if (fraction >= 10)
            decimalPlaces = 2;
        else
            decimalPlaces = 2;
    
        // Group 0 keeps the whole number, with no decimals and no letter.
        if (index > 0)
        {
            fraction = (float) Math.Round(fraction, decimalPlaces, MidpointRounding.AwayFromZero);
        }
    
        sb.AppendNumber((float)fraction, decimalPlaces);
        if (index > 0)
            sb.Append(letter.Value);
    }

    public void ToStringPretty(MoneyTypes type, StringBuilder sb, bool showPlusIcon = false)
    {
        ToStringPretty(Get(type), sb, showPlusIcon);
    }

    /// <summary>
    /// Writes each non-zero currency pretty-printed with its localized snippet, in the order coins,
    /// bills, medals, tickets. isFirstType becomes true after the first entry, so each later entry
    /// gets a leading space. An all-zero amount writes 0 with the coin snippet, so the text is
    /// never empty.
    /// </summary>
    public void ToString(StringBuilder sb, bool showPlusIcon = false)
    {
        bool isFirstType = false;
        if (coins != 0)
        {
            ToStringPretty(coins, sb, showPlusIcon);
            sb.Append((Localization.GetSnippet("{Coins}")));
            isFirstType = true;
        }

        if (bills != 0)
        {
            if (isFirstType)
                sb.Append(' ');
            ToStringPretty(bills, sb, showPlusIcon);
            sb.Append(Localization.GetSnippet("{Bills}"));
            isFirstType = true;
        }

        if (medals != 0)
        {
            if (isFirstType)
                sb.Append(' ');
            ToStringPretty(medals, sb, showPlusIcon);
            sb.Append(Localization.GetSnippet("{Medals}"));
            isFirstType = true;
        }
        if (tickets != 0)
        {
            if (isFirstType)
                sb.Append(' ');
            ToStringPretty(tickets, sb, showPlusIcon);
            sb.Append(Localization.GetSnippet("{Tickets}"));
            isFirstType = true;
        }
        if (medals == 0 && bills == 0 && coins == 0 && tickets == 0)
        {
            sb.AppendNumber(0);
            sb.Append((Localization.GetSnippet("{Coins}")));
        }
    }

    /// <summary>
    /// Adds each currency separately; nothing here clamps the result, so it can go negative.
    /// </summary>
    public static FarmMoney operator +(FarmMoney money1, FarmMoney money2)
    {
        return new FarmMoney(
            money1.coins + money2.coins, 
            money1.bills + money2.bills,
            money1.medals + money2.medals,
            money1.tickets + money2.tickets
        );
    }

    public static FarmMoney operator -(FarmMoney money1, FarmMoney money2)
    {
        return new FarmMoney(
            (money1.coins - money2.coins), 
            (money1.bills - money2.bills),
            (money1.medals - money2.medals),
            (money1.tickets - money2.tickets)
        );
    }

    /// <summary>
    /// Scales each count and rounds it to the nearest whole value.
    /// </summary>
    public static FarmMoney operator *(FarmMoney money1, float value)
    {
        return new FarmMoney(
            (long) Math.Round(money1.coins * value), 
            (long) Math.Round(money1.bills * value), 
            (long) Math.Round(money1.medals * value),
            (long) Math.Round(money1.tickets * value)
        );
    }

    /// <summary>
    /// Divides each count and rounds up, so 5 coins divided by 2 gives 3.
    /// </summary>
    public static FarmMoney operator /(FarmMoney money1, float value)
    {
        return new FarmMoney(
            (long) Math.Ceiling(money1.coins / value), 
            (long) Math.Ceiling(money1.bills / value), 
            (long) Math.Ceiling(money1.medals / value),
            (long) Math.Ceiling(money1.tickets / value)
        );
    }

    public static FarmMoney operator -(FarmMoney money)
    {
        return new FarmMoney(-money.coins, -money.bills, -money.medals, -money.tickets);
    }

    public static bool operator ==(FarmMoney money1, FarmMoney money2)
    {
        return money1.coins == money2.coins
               && money1.bills == money2.bills
               && money1.medals == money2.medals
               && money1.tickets == money2.tickets;
    }

    public static bool operator !=(FarmMoney money1, FarmMoney money2)
    {
        return money1.coins != money2.coins
               || money1.bills != money2.bills
               || money1.medals != money2.medals
               || money1.tickets != money2.tickets;
    }

    /// <summary>
    /// Orders by tickets first, then medals, bills and coins, so 1 ticket and 0 coins compares
    /// above 0 tickets and 1,000,000 coins.
    /// </summary>
    public int CompareTo(FarmMoney m1)
    {
        if (tickets != m1.tickets)
        {
            return tickets.CompareTo(m1.tickets);
        }

        if (medals != m1.medals)
        {
            return medals.CompareTo(m1.medals);
        }

        if (bills != m1.bills)
        {
            return bills.CompareTo(m1.bills);
        }

        if (coins != m1.coins)
        {
            return coins.CompareTo(m1.coins);
        }

        return 0;
    }
}
