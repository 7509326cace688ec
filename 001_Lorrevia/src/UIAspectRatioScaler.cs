/*
 * At Start only, scales this element to Scale on screens narrower than MinAspectRatio: 1280x1024
 * gives 1.25 < 1.3, so 0.8.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIAspectRatioScaler : MonoBehaviour
{
    public float MinAspectRatio = 1.3f;
    public float Scale = 0.8f;

    private void Start()
    {
        float aspectRatio = (float)Screen.width / Screen.height;
        if (aspectRatio < MinAspectRatio)
            GetComponent<RectTransform>().localScale = new Vector3(Scale, Scale, 1);
    }
}
