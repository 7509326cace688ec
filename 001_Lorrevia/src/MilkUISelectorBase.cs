/*
 * Implements a left/right cycling selector over a list of options. Arrow moves, or a click on
 * either side of centerTransform, step Value. The setter wraps the index around the list, and each
 * accepted change calls Refresh and then raises onValueChanged. Subclasses only render the chosen
 * option, through RefreshValue.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.EventSystems;

[Serializable]
public class MilkUISelectorEvent : UnityEvent<int> {}

public abstract class MilkUISelectorBase<T> : Selectable, IPointerClickHandler
{
    [Space]
    public MilkUISelectorEvent onValueChanged;

    public RectTransform centerTransform;

    [SerializeField, Header("Selector Properties")]
    private List<T> options = new List<T>();

    private int value;

    public List<T> Options { get { return options; } set { options = value; Refresh(); } }

    protected override void Awake()
    {
        base.Awake();
        Refresh();
    }

    public int Value
    {
        get
        {
            return value;
        }
        set
        { 
            // Setting the same index, or any index on an empty list, gives no refresh and no
            // event.
            if (value == this.value || options.Count == 0)
                return;

            // Wraps rather than clamps: with 3 options, 3 becomes 0 and -1 becomes 2, so ++ and --
            // cycle.
            if (value > options.Count - 1)
                this.value = 0;
            else if (value < 0)
                this.value = options.Count - 1;
            else this.value = value;
            Refresh();

            onValueChanged.Invoke(this.value);
        }
    }

    public override void OnMove(AxisEventData data)
    {
        // Left and right change the value and keep focus here; other directions use normal
        // Selectable navigation.
        switch (data.moveDir)
        {
            case MoveDirection.Up:
            case MoveDirection.Down:
            case MoveDirection.None:
                base.OnMove(data);
                break;
            case MoveDirection.Left:
                SelectLeft();
                break;
            case MoveDirection.Right:
                SelectRight();
                break;
        }
    }

    public void OnPointerClick(PointerEventData data)
    {
        // A click right of the centre's screen position steps forward; anywhere else steps back.
        if (PanelManager.Instance.UICamera.WorldToScreenPoint(centerTransform.position).x < Input.mousePosition.x)
            SelectRight();
        else
            SelectLeft();
    }

    public Rect RectTransformToScreenSpace(RectTransform transform)
    {
        Vector2 size = Vector2.Scale(transform.rect.size, transform.lossyScale);
        float x = transform.position.x + transform.anchoredPosition.x;
        float y = Screen.height - transform.position.y - transform.anchoredPosition.y;
        return new Rect(x, y, size.x, size.y);
    }

    void SelectRight()
    {
        if (!IsActive() || !IsInteractable())
            return;

        Value++;
    }

    void SelectLeft()
    {
        if (!IsActive() || !IsInteractable())
            return;

        Value--;
    }

    public void Refresh()
    {
        if (options.Count == 0)
            return;

        // Clamped because Options can be replaced by a shorter list without resetting Value.
        T data = options[Mathf.Clamp(Value, 0, options.Count - 1)];

        RefreshValue(data);
    }

    protected abstract void RefreshValue(T data);

}
