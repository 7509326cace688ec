/*
 * A flag item definition that caches its full id, "Flag" plus Id, and that string's hash when the
 * asset is enabled. It also records whether the flag is a country flag.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "FlagDefinition", menuName = "Definitions/Farm/Flag")]
public class FlagDefinition : ItemDefinition
{
    private string cachedId;
    private int cachedHash;

    public bool IsCountryFlag = true;

    public override string FullId { get { return cachedId; } }
    public override int FullIdHash { get { return cachedHash; } }

    virtual protected void OnEnable()
    {
        cachedId = "Flag" + Id;
        cachedHash = cachedId.GetHashCode();
    }
}
