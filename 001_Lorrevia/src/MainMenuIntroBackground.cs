/*
 * Covers the menu with a white image that fades out, but only when the previous start panel was
 * Intro. In every other case the object destroys itself. Start, OnEnable, the fade coroutine and
 * Update all move it to the last sibling, so it draws over panels added later, and they force a
 * canvas layout rebuild.
 */
using Lorrevia.UI;
using Lorrevia.Utils;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

class MainMenuIntroBackground : MonoBehaviour
{
    Image image;

    void Start()
    {
        image = GetComponent<Image>();

        switch (MenuScreenScript.PreviousStartPanel)
        {
            case MenuScreenScript.MainMenuStartPanels.Default:
            default:
                Destroy(gameObject);
                break;
            // Starts fully opaque white, fades its alpha from 1 to 0 with SmoothStep, and then
            // destroys itself.
            case MenuScreenScript.MainMenuStartPanels.Intro:

                image.color = Color.white;

                StartCoroutine(FadeOut());

                // Push it to the same level as the panels.
                transform.SetSiblingIndex(transform.parent.childCount - 1);

                // Get correct transform for frame
                LayoutRebuilder.ForceRebuildLayoutImmediate(PanelManager.Instance.Canvas.GetComponent<RectTransform>());
                break;
        }
    }

    void OnEnable()
    {
        transform.SetSiblingIndex(transform.parent.childCount - 1);
    }

    IEnumerator FadeOut()
    {
        image.color = Color.white;

        yield return new WaitForEndOfFrame();
        transform.SetSiblingIndex(transform.parent.childCount - 1);

        // Get correct transform for frame
        LayoutRebuilder.ForceRebuildLayoutImmediate(PanelManager.Instance.Canvas.GetComponent<RectTransform>());

        yield return Coroutines.LerpValue(1f, 0f, (f) => { image.color = new Color(1f, 1f, 1f, f); }, Coroutines.LerpType.SmoothStep, 1f, true);
        Destroy(gameObject);
    }

    void Update()
    {
        // Repeated every frame, because new panels become later siblings and would otherwise draw
        // over this image.
        transform.SetSiblingIndex(transform.parent.childCount - 1);
        LayoutRebuilder.ForceRebuildLayoutImmediate(PanelManager.Instance.Canvas.GetComponent<RectTransform>());
    }
}
