/*
 * Shows the selected colour option by tinting the ColorPreview image, if one is assigned.
 */
using UnityEngine;
using UnityEngine.UI;

public class MilkUISelectorColor : MilkUISelectorBase<Color>
{
    public Image ColorPreview;

    protected override void RefreshValue(Color data)
    {
        if (ColorPreview != null)
            ColorPreview.color = data;
    }
}
