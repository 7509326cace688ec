/*
 * A farmhand body customisation item that pairs a male and a female character body and caches its
 * own full id and hash.
 */
using Lorrevia.Utils;

using UnityEngine;

[CreateAssetMenu(menuName = "Definitions/Character/Farmhand Body Definition")]
public class FarmhandBodyDefinition : CustomizationItemDefinition
{
    private string cachedId;
    private int cachedHash;

    public CharacterBodyDefinition BodyMale;
    public CharacterBodyDefinition BodyFemale;

    public override string FullId { get { return cachedId; } }
    public override int FullIdHash { get { return cachedHash; } }

    /// <summary>
    /// Any body type other than Female or Male returns null.
    /// </summary>
    public CharacterBodyDefinition GetBody(BodyTypes bodyType)
    {
        switch (bodyType)
        {
            case BodyTypes.Female: return BodyFemale;
            case BodyTypes.Male: return BodyMale;
            default: return null;
        }
    }

    /// <summary>
    /// The full id is "Farmhand" plus Id. Its hash is the value FarmhandSelection writes to the
    /// network and resolves on Read.
    /// </summary>
    void OnEnable()
    {
        cachedId = "Farmhand" + Id;
        cachedHash = cachedId.GetHashCode();
    }
}
