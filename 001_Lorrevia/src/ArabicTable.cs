/*
 * Replaces single characters using a fixed table of integer code points that is built once and
 * shared through the lazily created Instance. Convert widens the char to int for the lookup and
 * narrows the mapped value back to char, and returns any character without an entry unchanged.
 */
using System.Collections.Generic;

internal class ArabicTable
{
    /// <summary>
    /// Keys are input code points and values their replacements; Dictionary.Add throws on a
    /// repeated key, so each key may appear only once in the constructor.
    /// </summary>
    private Dictionary<int, int> mapList;

    private ArabicTable()
    {
        mapList = new Dictionary<int, int>();

        mapList.Add(1569, 65152);
        mapList.Add(1575, 65165);
        mapList.Add(1571, 65155);
        mapList.Add(1572, 65157);
        mapList.Add(1573, 65159);
        mapList.Add(1609, 64508);
        mapList.Add(1574, 65161);
        mapList.Add(1576, 65167);
        mapList.Add(1578, 65173);
        mapList.Add(1579, 65177);
        mapList.Add(1580, 65181);
        mapList.Add(1581, 65185);
        mapList.Add(1582, 65189);
        mapList.Add(1583, 65193);
        mapList.Add(1584, 65195);
        mapList.Add(1585, 65197);
        mapList.Add(1586, 65199);
        mapList.Add(1587, 65201);
        mapList.Add(1588, 65205);
        mapList.Add(1589, 65209);
        mapList.Add(1590, 65213);
        mapList.Add(1591, 65217);
        mapList.Add(1592, 65221);
        mapList.Add(1593, 65225);
        mapList.Add(1594, 65229);
        mapList.Add(1601, 65233);
        mapList.Add(1602, 65237);
        mapList.Add(1603, 65241);
        mapList.Add(1604, 65245);
        mapList.Add(1605, 65249);
        mapList.Add(1606, 65253);
        mapList.Add(1607, 65257);
        mapList.Add(1608, 65261);
        mapList.Add(1610, 65265);

        mapList.Add(1570, 65153);
        mapList.Add(1577, 65171);
        mapList.Add(1662, 64342);
        mapList.Add(1670, 64378);
        mapList.Add(1688, 64394);
        mapList.Add(1711, 64402);
        mapList.Add(1705, 64398);
    }

    private static ArabicTable instance;

    /// <summary>
    /// Builds the table on first access and returns that same object until ClearInstance runs.
    /// </summary>
    public static ArabicTable Instance
    {
        get
        {
            if (instance == null)
            {
                instance = new ArabicTable();
            }
            return instance;
        }
    }

    /// <summary>
    /// The next Instance access rebuilds the table, while callers still holding the old object keep
    /// using it.
    /// </summary>
    public static void ClearInstance()
    {
        instance = null;
    }

    internal char Convert(char toBeConverted)
    {
        if (mapList.ContainsKey(toBeConverted))
            return (char)mapList[toBeConverted];
        else
            return toBeConverted;
    }
}
