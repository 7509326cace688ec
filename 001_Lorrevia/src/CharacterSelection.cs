/*
 * Holds one avatar's look: a CharacterFeatures record of body type, colours and scale, plus one
 * definition each for body, head, hair, glasses and backpack, and four emote slots. Every
 * construction path ends with each slot filled, either from CharacterManager defaults or through
 * checkNull, so ToXml and Write can read FullId and FullIdHash from every item. The XML pair and
 * the network pair carry the same data. XML stores item ids as strings and the network stream
 * stores their integer hashes. Each reader resolves them back through CharacterManager and passes
 * them to the private constructor.
 */
using System;
using System.Xml.Linq;
using System.Linq;
using UnityEngine;
using Lorrevia;
using Lorrevia.Utils;

public class CharacterSelection
{
    public CharacterFeatures Features;

    public CharacterBodyDefinition Body;
    public CharacterHeadDefinition Head;
    public CharacterHairDefinition Hair;
    public CharacterGlassesDefinition Glasses;
    public CharacterBackpackDefinition Backpack;
    /// <summary>
    /// Every constructor here builds this with four entries, and Read and FromXml always read
    /// exactly four. Write and ToXml loop over its actual length, so they depend on it staying at
    /// four.
    /// </summary>
    public CharacterEmoteDefinition[] EmoteList;


    /// <summary>
    /// Starts with a female body and picks each item's default for that body type. Glasses and
    /// backpack defaults are always looked up with BodyTypes.Male, whatever the body type.
    /// </summary>
    public CharacterSelection()
    {
        Features = new CharacterFeatures();
        Features.BodyType = BodyTypes.Female;

        EmoteList = new CharacterEmoteDefinition[4];

        Body = CharacterManager.GetDefaultItem<CharacterBodyDefinition>(AvatarCustomizationCategory.Body, Features.BodyType);
        Head = CharacterManager.GetDefaultItem<CharacterHeadDefinition>(AvatarCustomizationCategory.Head, Features.BodyType);
        Hair = CharacterManager.GetDefaultItem<CharacterHairDefinition>(AvatarCustomizationCategory.Hair, Features.BodyType);
        Glasses = CharacterManager.GetDefaultItem<CharacterGlassesDefinition>(AvatarCustomizationCategory.Glasses, BodyTypes.Male);
        Backpack = CharacterManager.GetDefaultItem<CharacterBackpackDefinition>(AvatarCustomizationCategory.Backpack, BodyTypes.Male);

        // Copies at most four emotes. If CharacterManager holds fewer, the remaining slots stay
        // null, because this constructor does not call checkNull. With two catalogue emotes, slots
        // 2 and 3 are null.
        for (int i = 0; i < Math.Min(EmoteList.Length, CharacterManager.emoteList.Count); ++i)
        {
            EmoteList[i] = CharacterManager.emoteList[i];
        }
    }

    /// <summary>
    /// EmoteList is still null at this point, so Assign allocates a fresh four-slot array rather
    /// than sharing the source's array.
    /// </summary>
    public CharacterSelection(CharacterSelection otherSelection)
    {
        Assign(otherSelection);
    }

    /// <summary>
    /// Used by FromXml and Read. An emote array of any length other than four is dropped, which
    /// leaves EmoteList null so that checkNull allocates a new one. checkNull also replaces any
    /// item lookup that came back null with a default.
    /// </summary>
    private CharacterSelection(CharacterFeatures features, CharacterBodyDefinition body, CharacterHeadDefinition head, CharacterHairDefinition hair, CharacterGlassesDefinition glasses, CharacterBackpackDefinition backpack, CharacterEmoteDefinition[] emotes)
    {
        Features = features;
        Body = body;
        Head = head;
        Hair = hair;
        Glasses = glasses;
        Backpack = backpack;

        if (emotes != null && emotes.Length == 4)
        {
            EmoteList = emotes;
        }
        
        checkNull();
    }

    /// <summary>
    /// Replaces each null item with the CharacterManager default. Body, head and hair use the
    /// current Features.BodyType, so Features must already be set. Glasses and backpack use
    /// BodyTypes.Male. A null emote slot takes the catalogue emote at the same index.
    /// </summary>
    private void checkNull()
    {
        if (Body == null)
        {
            Body = CharacterManager.GetDefaultItem<CharacterBodyDefinition>(AvatarCustomizationCategory.Body, Features.BodyType);
        }

        if (Head == null)
        {
            Head = CharacterManager.GetDefaultItem<CharacterHeadDefinition>(AvatarCustomizationCategory.Head, Features.BodyType);
        }

        if (Hair == null)
        {
            Hair = CharacterManager.GetDefaultItem<CharacterHairDefinition>(AvatarCustomizationCategory.Hair, Features.BodyType);
        }

        if (Glasses == null)
        {
            Glasses = CharacterManager.GetDefaultItem<CharacterGlassesDefinition>(AvatarCustomizationCategory.Glasses, BodyTypes.Male);
        }

        if (Backpack == null)
        {
            Backpack = CharacterManager.GetDefaultItem<CharacterBackpackDefinition>(AvatarCustomizationCategory.Backpack, BodyTypes.Male);
        }

        if (EmoteList == null)
        {
            EmoteList = new CharacterEmoteDefinition[4];
        }

        for (int i = 0; i < EmoteList.Length; ++i)
        {
            if (EmoteList[i] == null)
            {
                EmoteList[i] = CharacterManager.emoteList[i];
            }
        }
    }

    public void SetBodyType(BodyTypes bodyType)
    {
        // Does nothing when the type is unchanged, so calling it again keeps the chosen body, head
        // and hair.
        if (Features.BodyType != bodyType)
        {
            Features.BodyType = bodyType;

            // A real change always resets body, head and hair to the new type's defaults and
            // discards earlier picks.
            Body = CharacterManager.GetDefaultItem<CharacterBodyDefinition>(AvatarCustomizationCategory.Body, Features.BodyType);
            Head = CharacterManager.GetDefaultItem<CharacterHeadDefinition>(AvatarCustomizationCategory.Head, Features.BodyType);
            Hair = CharacterManager.GetDefaultItem<CharacterHairDefinition>(AvatarCustomizationCategory.Hair, Features.BodyType);

            // Glasses are kept unless they are tied to a specific body type that differs from the
            // new one. Backpack and emotes are never touched.
            if (Glasses.RequiresBodyType && Glasses.BodyType != bodyType)
            {
                Glasses = CharacterManager.GetDefaultItem<CharacterGlassesDefinition>(AvatarCustomizationCategory.Glasses, Features.BodyType);
            }
        }
    }

    public void Assign(CharacterSelection selection)
    {
        // Features gets a new CharacterFeatures object built from the source's rather than the
        // same reference. The item definitions below are shared references.
        Features = new CharacterFeatures(selection.Features);

        Body = selection.Body;
        Head = selection.Head;
        Hair = selection.Hair;
        Glasses = selection.Glasses;
        Backpack = selection.Backpack;

        // An existing array is reused and overwritten in place.
        if (EmoteList == null)
        {
            EmoteList = new CharacterEmoteDefinition[4];
        }

        if (selection.EmoteList != null)
        {
            // Copies only as many slots as both arrays have. With a shorter source, the remaining
            // slots keep their previous values, and checkNull then fills any that are null.
            for (int i = 0; i < EmoteList.Length && i < selection.EmoteList.Length; ++i)
            {
                EmoteList[i] = selection.EmoteList[i];
            }
        }

        checkNull();
    }

    public void ToXml(XElement xe)
    {
        // Fills any null slot first, so that every FullId read below has an object.
        checkNull();

        xe.SetEnumAttribute("bodyType", Features.BodyType);
        xe.SetIntAttribute("skinColor", Features.SkinColor);
        xe.SetIntAttribute("hairColor", Features.HairColor);
        xe.SetIntAttribute("eyeColor", Features.EyeColor);
        xe.SetFloatAttribute("scale", Features.Scale);
        xe.SetAttribute("body", Body.FullId);
        xe.SetAttribute("head", Head.FullId);
        xe.SetAttribute("hair", Hair.FullId);
        xe.SetAttribute("glasses", Glasses.FullId);
        xe.SetAttribute("backpack", Backpack.FullId);

        // Emote attributes are named by index: emote0 to emote3 for the usual four slots. FromXml
        // reads exactly those four names.
        for (int i = 0; i < EmoteList.Length; ++i)
        {
            xe.SetAttribute("emote" + i, EmoteList[i].FullId);
        }
    }

    /// <summary>
    /// Mirrors ToXml attribute for attribute. Each item is resolved from its stored FullId through
    /// CharacterManager.
    /// </summary>
    public static CharacterSelection FromXml(XElement xe)
    {
        var features = new CharacterFeatures();
        features.BodyType = xe.ParseEnumAttribute<BodyTypes>("bodyType");
        features.SkinColor = xe.ParseIntAttribute("skinColor");
        features.HairColor = xe.ParseIntAttribute("hairColor");
        features.EyeColor = xe.ParseIntAttribute("eyeColor");
        features.Scale = xe.ParseFloatAttribute("scale");

        CharacterBodyDefinition body = CharacterManager.GetCharacterItem<CharacterBodyDefinition>(xe.GetAttribute("body"));
        CharacterHeadDefinition head = CharacterManager.GetCharacterItem<CharacterHeadDefinition>(xe.GetAttribute("head"));
        CharacterHairDefinition hair = CharacterManager.GetCharacterItem<CharacterHairDefinition>(xe.GetAttribute("hair"));
        CharacterGlassesDefinition glasses = CharacterManager.GetCharacterItem<CharacterGlassesDefinition>(xe.GetAttribute("glasses"));
        CharacterBackpackDefinition backpack = CharacterManager.GetCharacterItem<CharacterBackpackDefinition>(xe.GetAttribute("backpack"));

        CharacterEmoteDefinition[] emotes = new CharacterEmoteDefinition[4];
        for (int i = 0; i < emotes.Length; ++i)
        {
            emotes[i] = CharacterManager.GetCharacterItem<CharacterEmoteDefinition>(xe.GetAttribute("emote" + i));
        }

        return new CharacterSelection(features, body, head, hair, glasses, backpack, emotes);
    }

    /// <summary>
    /// The field order here is the wire format and must match Read exactly. It is the body type as
    /// one byte, three colour ints, the scale as a float, then five item hashes and one hash per
    /// emote.
    /// </summary>
    public void Write(UnityEngine.Networking.NetworkWriter writer)
    {
        writer.Write((byte)Features.BodyType);
        writer.Write(Features.SkinColor);
        writer.Write(Features.HairColor);
        writer.Write(Features.EyeColor);
        writer.Write(Features.Scale);
        writer.Write(Body.FullIdHash);
        writer.Write(Head.FullIdHash);
        writer.Write(Hair.FullIdHash);
        writer.Write(Glasses.FullIdHash);
        writer.Write(Backpack.FullIdHash);

        for (int i = 0; i < EmoteList.Length; ++i)
        {
            writer.Write(EmoteList[i].FullIdHash);
        }
    }

    /// <summary>
    /// Reads the fields in the order Write produced them and always reads four emote hashes.
    /// </summary>
    public static CharacterSelection Read(UnityEngine.Networking.NetworkReader reader)
    {
        var features = new CharacterFeatures();
        features.BodyType = (BodyTypes)reader.ReadByte();
        features.SkinColor = reader.ReadInt32();
        features.HairColor = reader.ReadInt32();
        features.EyeColor = reader.ReadInt32();
        features.Scale = reader.ReadSingle();
        CharacterBodyDefinition body = CharacterManager.GetCharacterItemByHash<CharacterBodyDefinition>(reader.ReadInt32());
        CharacterHeadDefinition head = CharacterManager.GetCharacterItemByHash<CharacterHeadDefinition>(reader.ReadInt32());
        CharacterHairDefinition hair = CharacterManager.GetCharacterItemByHash<CharacterHairDefinition>(reader.ReadInt32());
        CharacterGlassesDefinition glasses = CharacterManager.GetCharacterItemByHash<CharacterGlassesDefinition>(reader.ReadInt32());
        CharacterBackpackDefinition backpack = CharacterManager.GetCharacterItemByHash<CharacterBackpackDefinition>(reader.ReadInt32());
        CharacterEmoteDefinition[] emotes = new CharacterEmoteDefinition[4];
        for (int i = 0; i < emotes.Length; ++i)
        {
            emotes[i] = CharacterManager.GetCharacterItemByHash<CharacterEmoteDefinition>(reader.ReadInt32());
        }

        return new CharacterSelection(features, body, head, hair, glasses, backpack, emotes);
    }
}
