/*
 * Plays UI sounds through ButtonAudio: a select sound on selection or hover, and an interact sound
 * on submit, click, or a value change of an attached slider or selector. Selection and
 * value-change sounds are suppressed within 1/30 s of Awake and within 0.1 s of a panel change.
 * getPan can place sounds left or right from the element's screen position.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

[RequireComponent(typeof(Selectable))]
public class UIButtonSound : MonoBehaviour, ISelectHandler, ISubmitHandler, IPointerEnterHandler, IPointerClickHandler, IDeselectHandler
{
    public ButtonAudio ButtonAudio;

    float creationTime;
    RectTransform rectTransform;

    void Awake()
    {
        creationTime = Time.realtimeSinceStartup;
        rectTransform = GetComponent<RectTransform>();

        var slider = GetComponent<Slider>();
        if (slider != null)
        {
            slider.onValueChanged.AddListener((float value) =>
            {
                ValueChanged();
            });
        }

        var selector = GetComponent<MilkUISelector>(); 
        if (selector != null)
            selector.onValueChanged.AddListener((int value) => { ValueChanged(); });

        var colorSelector = GetComponent<MilkUISelectorColor>();
        if (colorSelector != null)
            colorSelector.onValueChanged.AddListener((int value) => { ValueChanged(); });
    }

    /// <summary>
    /// Covers the initial selection and value setup that happens right after Awake.
    /// </summary>
    private bool IsFirstFrame { get { return Time.realtimeSinceStartup - creationTime < 1.0f / 30.0f; } }


    float getPan()
    {
        if (ButtonAudio == null)
            return 0;

        if (ButtonAudio.Spatialize > 0 && rectTransform != null)
        {
            float pan = PanelManager.Instance.UICamera.WorldToViewportPoint(rectTransform.position).x;
            // Maps viewport x 0..1 to pan -1..1 as 2x - 1, so x = 0.25 gives -0.5.
            pan -= 1 - pan;
            return pan;
        }
        else
            return 0;
    }


    public void OnSelect(BaseEventData evd)
    {
        // wasSelected stops a hover from replaying the sound on the control that already holds
        // selection.
        if (!wasSelected && !IsFirstFrame && ButtonAudio != null && MilkPanel.TimeSinceLastPanelChange > 0.1f)
            ButtonAudio.PlaySelectSound(getPan());

        // Only a real EventSystem selection sets wasSelected; pointer enter alone does not.
        if (EventSystem.current.currentSelectedGameObject == gameObject)
            wasSelected = true;
    }

    void ValueChanged()
    {
        if (ButtonAudio != null && MilkPanel.TimeSinceLastPanelChange > 0.1f && !IsFirstFrame)
            ButtonAudio.PlayInteractSound(getPan());
    }


    public void OnPointerEnter(PointerEventData evd)
    {
        OnSelect(evd);
    }

    public void OnSubmit(BaseEventData evd)
    {
        // Submit and click sounds skip the timing guards.
        if (ButtonAudio != null)
            ButtonAudio.PlayInteractSound(getPan());
    }

    public void OnPointerClick(PointerEventData evd)
    {
        OnSubmit(evd);
    }

    bool wasSelected;
    public void OnDeselect(BaseEventData eventData)
    {
        wasSelected = false;
    }
}
