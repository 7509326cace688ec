// Stand-in for UnityEngine.UI.Selectable (+ Navigation, AnimationTriggers): interactable state, selection through the EventSystem,
// navigation. Layout is not computed, so Automatic, Vertical and Horizontal navigation take the first (Down, Right) or last
// (Up, Left) active, interactable Selectable in the subtree of the next or previous sibling, nearest first; finding none
// there, they go on from the parent among the parent's siblings, and so on up. The content of a ScrollRect that scrolls only
// vertically (horizontal false) is a column: Left/Right from inside it skip its rows and go on from the ScrollRect.
// Vertical answers only Up/Down, Horizontal only Left/Right, Explicit its set neighbour, None nothing.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public struct Navigation
    {
        public enum Mode { None = 0, Horizontal = 1, Vertical = 2, Automatic = 3, Explicit = 4 }

        public Mode mode { get; set; }
        public Selectable selectOnUp { get; set; }
        public Selectable selectOnDown { get; set; }
        public Selectable selectOnLeft { get; set; }
        public Selectable selectOnRight { get; set; }
    }

    [System.Serializable]
    public class AnimationTriggers
    {
        public string normalTrigger { get; set; } = "Normal";
    }

    public class Selectable : UIBehaviour, IMoveHandler
    {
        public bool interactable { get; set; } = true;
        public Navigation navigation { get; set; } = new Navigation { mode = Navigation.Mode.Automatic };
        public AnimationTriggers animationTriggers { get; set; } = new AnimationTriggers();

        /// <summary>Interactable unless it, or a CanvasGroup on it or a parent, is set not interactable.</summary>
        public virtual bool IsInteractable()
        {
            if (!interactable)
                return false;
            for (Transform t = transform; t != null; t = t.parent)
            {
                CanvasGroup group = t.GetComponent<CanvasGroup>();
                if (group != null && group.enabled && !group.interactable)
                    return false;
            }
            return true;
        }

        public virtual void Select()
        {
            if (EventSystem.current == null || EventSystem.current.alreadySelecting)
                return;
            EventSystem.current.SetSelectedGameObject(gameObject);
        }

        public Selectable FindSelectableOnUp() { return Find(navigation.selectOnUp, Navigation.Mode.Vertical, -1); }
        public Selectable FindSelectableOnDown() { return Find(navigation.selectOnDown, Navigation.Mode.Vertical, 1); }
        public Selectable FindSelectableOnLeft() { return Find(navigation.selectOnLeft, Navigation.Mode.Horizontal, -1); }
        public Selectable FindSelectableOnRight() { return Find(navigation.selectOnRight, Navigation.Mode.Horizontal, 1); }

        Selectable Find(Selectable explicitNext, Navigation.Mode axis, int step)
        {
            if (navigation.mode == Navigation.Mode.Explicit)
                return explicitNext;
            if (navigation.mode != Navigation.Mode.Automatic && navigation.mode != axis)
                return null;
            ScrollRect column = axis == Navigation.Mode.Horizontal ? GetComponentInParent<ScrollRect>() : null;
            for (Transform from = column != null && !column.horizontal ? column.transform : transform;
                from.parent != null; from = from.parent)
            {
                Transform parent = from.parent;
                for (int i = from.GetSiblingIndex() + step; i >= 0 && i < parent.childCount; i += step)
                {
                    Selectable[] inside = parent.GetChild(i).GetComponentsInChildren<Selectable>();
                    for (int j = step > 0 ? 0 : inside.Length - 1; j >= 0 && j < inside.Length; j += step)
                    {
                        if (inside[j].IsActive() && inside[j].IsInteractable())
                            return inside[j];
                    }
                }
            }
            return null;
        }

        public virtual void OnMove(AxisEventData eventData)
        {
            Selectable next = null;
            switch (eventData.moveDir)
            {
                case MoveDirection.Up: next = FindSelectableOnUp(); break;
                case MoveDirection.Down: next = FindSelectableOnDown(); break;
                case MoveDirection.Left: next = FindSelectableOnLeft(); break;
                case MoveDirection.Right: next = FindSelectableOnRight(); break;
            }
            if (next != null && next.IsActive())
                eventData.selectedObject = next.gameObject;
        }
    }
}
