/*
 * Wraps the farmhand body choice and refills it with CharacterManager's default whenever it would
 * be null. Like CharacterSelection, it round-trips through XML by FullId and through the network
 * by FullIdHash, and Read and FromXml resolve the stored value back to a definition.
 */
using System.Xml.Linq;

using Lorrevia.Utils;

using UnityEngine.Assertions;

public class FarmhandSelection
{
    public FarmhandBodyDefinition Body;

    public FarmhandSelection()
    {
        Body = CharacterManager.GetDefaultItem<FarmhandBodyDefinition>();
    }

    public FarmhandSelection(FarmhandSelection otherSelection)
    {
        Assign(otherSelection);
    }

    public FarmhandSelection(FarmhandBodyDefinition bodyId)
    {
        Body = bodyId;
        checkNull();
    }

    /// <summary>
    /// This can still be false after checkNull if CharacterManager provides no default body.
    /// </summary>
    public bool IsValid {  get { return Body != null; } }

    private void checkNull()
    {
        if (Body == null)
        {
            Body = CharacterManager.GetDefaultItem<FarmhandBodyDefinition>();
        }
    }

    public void Assign(FarmhandSelection selection)
    {
        // A null source is ignored and the current body is kept. The default is used only if that
        // body is null too.
        if(selection != null)
        {
            Body = selection.Body;
        }
        checkNull();
    }

    public void ToXml(XElement xe)
    {
        checkNull();

        xe.SetAttribute("body", Body.FullId);
    }

    public void Write(UnityEngine.Networking.NetworkWriter writer)
    {
        // Writes only the 32-bit hash, so Read must consume exactly one Int32.
        writer.Write(Body.FullIdHash);
    }

    public static FarmhandSelection Read(UnityEngine.Networking.NetworkReader reader)
    {
        FarmhandBodyDefinition body = CharacterManager.GetFarmhandBodyByHash(reader.ReadInt32());
        return new FarmhandSelection(body);        
    }

    public static FarmhandSelection FromXml(XElement xe)
    {
        FarmhandBodyDefinition body = CharacterManager.GetFarmhandBody(xe.GetAttribute("body"));
        return new FarmhandSelection(body);
    }
}
