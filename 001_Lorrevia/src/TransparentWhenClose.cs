/*
 * Fades this object's child renderers out when the main camera comes within Distance, comparing
 * the _XZ() values of both positions, and fades them back in when it moves away. Update detects a
 * threshold crossing and restarts a fade coroutine. That coroutine steps alpha toward 0 or 1 with
 * SmoothDamp through setAlpha, which switches renderers off near zero alpha.
 */
using UnityEngine;
using Lorrevia.Utils;

public class TransparentWhenClose : MonoBehaviour
{
    public float Distance = 0.5f;
    public float FadeTime = 0.1f;
    public LayerMask IgnoreLayer;

    private bool visible = true;

    private Renderer[] renderers;
    private System.Collections.Generic.List<Material> materialList;

    private float currentAlpha = 1;
    private Camera cam;


    public void UpdateMaterialList()
    {
        if (materialList == null)
        {
            materialList = new System.Collections.Generic.List<Material>();
        }

        materialList.Clear();
        renderers = GetComponentsInChildren<Renderer>();
        foreach (Renderer r in renderers)
        {
            // Skips renderers whose layer bit is set in IgnoreLayer; for example, layer 8 tests
            // bit value 256. Their materials keep their color, but they stay in renderers and are
            // still enabled or disabled by setAlpha.
            if (((1 << r.gameObject.layer) & IgnoreLayer) != 0)
            {
                continue;
            }
            foreach (Material m in r.materials)
            {
                materialList.Add(m);
            }
        }
    }

    float currentAlphaVel;
    const float EPSILON = 0.01f;

    private void setAlpha(float alphaValue)
    {
        // Renderers are toggled only when alpha crosses EPSILON, not every frame.
        if ((currentAlpha > EPSILON && alphaValue <= EPSILON) ||
            (currentAlpha <= EPSILON && alphaValue > EPSILON))
        {
            foreach (Renderer r in renderers)
            {
                r.enabled = alphaValue > EPSILON;
            }
        }
        foreach (Material m in materialList)
        {
            m.color = new Color(m.color.r, m.color.g, m.color.b, alphaValue);
        }
        currentAlpha = alphaValue;
    }

    void Start()
    {
        UpdateMaterialList();
    }

    Coroutine fadeCoroutine;

    void Update()
    {
        if (cam == null)
        {
            cam = Camera.main;
        }

        if (materialList == null)
        {
            return;
        }

        Vector2 camPos = cam.transform.position._XZ();
        Vector2 thisPos = gameObject.transform.position._XZ();
        Vector2 relPos = thisPos - camPos;

        // Squared distances avoid a square root; the default 0.5 compares against 0.25.
        bool tempVisible = (relPos.sqrMagnitude > Distance * Distance);
        if (tempVisible != visible)
        {
            visible = tempVisible;
            if (fadeCoroutine != null)
            {
                StopCoroutine(fadeCoroutine);
            }
            fadeCoroutine = StartCoroutine(doFade(visible ? 1 : 0));
        }
    }

    System.Collections.IEnumerator doFade(float targetAlpha)
    {
        // Smooth time scales with the remaining gap: with FadeTime 0.1, a full fade from 1 to 0
        // uses 0.1 and a fade from 0.4 to 1 uses 0.06. currentAlphaVel carries over between fades.
        float proportionalTime = Mathf.Abs(currentAlpha - targetAlpha) * FadeTime;

        do
        {
            setAlpha(Mathf.SmoothDamp(currentAlpha, targetAlpha, ref currentAlphaVel, proportionalTime));
            yield return new WaitForEndOfFrame();
        }

        while (Mathf.Abs(currentAlpha - targetAlpha) > EPSILON);
        setAlpha(targetAlpha);
        yield break;
    }
}
