/*
 * Generates a farmhand appearance from a seed. It starts from a default CharacterSelection, then
 * uses a FastRandom seeded with randValue to draw body type, colours, scale, hair and head. The
 * body comes from the farmhand body definition for the drawn type. Glasses, backpack and emotes
 * stay at CharacterSelection's defaults.
 */
using System.Collections.Generic;
using System.Linq;

using Lorrevia.Utils;

using UnityEngine;

[CreateAssetMenu(menuName = "Definitions/Character/Farmhand Clothes Definition")]
public class FarmhandClothesDefinition : ScriptableObject
{
    const int MaxSkinColor = 7;
    const int MaxHairColor = 7;

    public List<CharacterHairDefinition> FemaleHairs;
    public List<CharacterHairDefinition> MaleHairs;
    public List<CharacterHeadDefinition> FemaleHeads;
    public List<CharacterHeadDefinition> MaleHeads;

    public CharacterSelection GetSelection(long randValue, FarmhandSelection farmhandSelection)
    {
        FastRandom rand = new FastRandom(randValue);

        // The draws happen in a fixed order, so a given seed keeps producing the same farmhand
        // only while this order of calls is kept.
        CharacterSelection sel = new CharacterSelection();
        var isMale = rand.NextBool();
        BodyTypes type = isMale ? BodyTypes.Male : BodyTypes.Female;

        // BodyType is written straight into Features rather than through SetBodyType. The body,
        // hair and head are then overwritten below.
        sel.Features.BodyType = type;
        sel.Features.EyeColor = rand.Next(CharacterManager.EyesColorList.Count);
        sel.Features.HairColor = rand.Next(MaxHairColor + 1);
        sel.Features.SkinColor = rand.Next(MaxSkinColor + 1);
        sel.Features.Scale = rand.NextFloat();

        sel.Body = farmhandSelection.Body.GetBody(type);
        sel.Hair = rand.PickOne(isMale ? MaleHairs : FemaleHairs);
        sel.Head = rand.PickOne(isMale ? MaleHeads : FemaleHeads);

        return sel;
    }
}
