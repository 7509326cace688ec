/*
 * Defines a two-colour tint and writes both colours into a material's _Color and _ColorB shader
 * properties. The property ids are looked up once, on the first Apply call, and all instances
 * share them through static fields. The instance Apply just forwards its own ColorA and ColorB.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "Definitions/Color Tint Definition")]
public class ColorTintDefinition : ItemDefinition
{
    public Color ColorA;
    public Color ColorB;

    public Color PreviewColor
    {
        get
        {
            return ColorA;
        }
    }

    static int ShaderColorA = 0;
    static int ShaderColorB;
    static bool hashInitialized = false;

    static private void initHashes()
    {
        ShaderColorA = Shader.PropertyToID("_Color");
        ShaderColorB = Shader.PropertyToID("_ColorB");
    }

    public static void Apply(Material mat, Color colorA, Color colorB)
    {
        // The flag is set before the lookup, so later calls skip initHashes.
        if (!hashInitialized)
        {
            hashInitialized = true;
            initHashes();
        }

        mat.SetColor(ShaderColorA, colorA);
        mat.SetColor(ShaderColorB, colorB);
    }

    public void Apply(Material mat)
    {
        Apply(mat, ColorA, ColorB);
    }
}
