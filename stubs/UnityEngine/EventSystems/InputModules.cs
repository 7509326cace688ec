// Stand-in for UnityEngine.EventSystems.BaseInputModule and PointerInputModule: the helpers and virtuals that input modules use and override.
// Nothing is drawn, so the mouse raycast hits nothing (pointerCurrentRaycast.gameObject is null).
namespace UnityEngine.EventSystems
{
    public abstract class BaseInputModule : UIBehaviour
    {
        private EventSystem m_EventSystem;
        private BaseEventData m_BaseEventData;
        private AxisEventData m_AxisEventData;

        protected EventSystem eventSystem
        {
            get
            {
                if (m_EventSystem == null)
                    m_EventSystem = GetComponent<EventSystem>();
                return m_EventSystem;
            }
        }

        public abstract void Process();
        public virtual void UpdateModule() { }
        public virtual bool IsModuleSupported() { return true; }
        public virtual bool ShouldActivateModule() { return enabled && gameObject.activeInHierarchy; }
        public virtual void ActivateModule() { }
        public virtual void DeactivateModule() { }

        protected virtual BaseEventData GetBaseEventData()
        {
            if (m_BaseEventData == null)
                m_BaseEventData = new BaseEventData(eventSystem);
            m_BaseEventData.Reset();
            return m_BaseEventData;
        }

        /// <summary>Below the dead zone the direction is None; otherwise the larger axis decides.</summary>
        protected virtual AxisEventData GetAxisEventData(float x, float y, float moveDeadZone)
        {
            if (m_AxisEventData == null)
                m_AxisEventData = new AxisEventData(eventSystem);
            m_AxisEventData.Reset();
            m_AxisEventData.moveVector = new Vector2(x, y);
            if (x * x + y * y < moveDeadZone * moveDeadZone)
                m_AxisEventData.moveDir = MoveDirection.None;
            else if (System.Math.Abs(x) > System.Math.Abs(y))
                m_AxisEventData.moveDir = x > 0 ? MoveDirection.Right : MoveDirection.Left;
            else
                m_AxisEventData.moveDir = y > 0 ? MoveDirection.Up : MoveDirection.Down;
            return m_AxisEventData;
        }

        protected static GameObject FindCommonRoot(GameObject g1, GameObject g2)
        {
            if (g1 == null || g2 == null)
                return null;
            for (Transform t1 = g1.transform; t1 != null; t1 = t1.parent)
                for (Transform t2 = g2.transform; t2 != null; t2 = t2.parent)
                    if (t1 == t2)
                        return t1.gameObject;
            return null;
        }

        /// <summary>Sends exit from the old target up to the common root, then enter from the new target up to it.</summary>
        protected void HandlePointerExitAndEnter(PointerEventData currentPointerData, GameObject newEnterTarget)
        {
            if (currentPointerData.pointerEnter == newEnterTarget)
                return;
            GameObject commonRoot = FindCommonRoot(currentPointerData.pointerEnter, newEnterTarget);
            if (currentPointerData.pointerEnter != null)
            {
                for (Transform t = currentPointerData.pointerEnter.transform; t != null && t.gameObject != commonRoot; t = t.parent)
                    ExecuteEvents.Execute(t.gameObject, currentPointerData, ExecuteEvents.pointerExitHandler);
            }
            // Unity also adds entered objects to the pointer's hovered list and removes exited
            // ones. This stub leaves that list untouched.
            currentPointerData.pointerEnter = newEnterTarget;
            if (newEnterTarget != null)
            {
                for (Transform t = newEnterTarget.transform; t != null && t.gameObject != commonRoot; t = t.parent)
                    ExecuteEvents.Execute(t.gameObject, currentPointerData, ExecuteEvents.pointerEnterHandler);
            }
        }
    }

    public abstract class PointerInputModule : BaseInputModule
    {
        public enum FramePressState { Pressed, Released, PressedAndReleased, NotChanged }

        public class MouseButtonEventData
        {
            public FramePressState buttonState;
            public PointerEventData buttonData;

            public bool PressedThisFrame() { return buttonState == FramePressState.Pressed || buttonState == FramePressState.PressedAndReleased; }
            public bool ReleasedThisFrame() { return buttonState == FramePressState.Released || buttonState == FramePressState.PressedAndReleased; }
        }

        protected class ButtonState
        {
            public PointerEventData.InputButton button;
            public MouseButtonEventData eventData = new MouseButtonEventData();
        }

        protected class MouseState
        {
            internal readonly ButtonState[] states = new ButtonState[3];

            public ButtonState GetButtonState(PointerEventData.InputButton button) { return states[(int)button]; }
        }

        private MouseState m_MouseState;

        /// <summary>One persistent pointer per mouse button, updated from Input each call; the raycast finds nothing.</summary>
        protected virtual MouseState GetMousePointerEventData(int id)
        {
            bool created = m_MouseState == null;
            if (created)
            {
                m_MouseState = new MouseState();
                for (int i = 0; i < 3; i++)
                {
                    m_MouseState.states[i] = new ButtonState { button = (PointerEventData.InputButton)i };
                    m_MouseState.states[i].eventData.buttonData = new PointerEventData(eventSystem) { button = (PointerEventData.InputButton)i };
                }
            }
            Vector2 pos = Input.mousePosition;
            for (int i = 0; i < 3; i++)
            {
                MouseButtonEventData state = m_MouseState.states[i].eventData;
                PointerEventData data = state.buttonData;
                data.Reset();
                data.delta = created ? Vector2.zero : pos - data.position;
                data.position = pos;
                data.scrollDelta = Input.mouseScrollDelta;
                // Unity raycasts through the event system here and stores the nearest hit. This
                // stub always stores an empty result, so no object is ever under the pointer.
                data.pointerCurrentRaycast = new RaycastResult();
                bool pressed = Input.GetMouseButtonDown(i);
                bool released = Input.GetMouseButtonUp(i);
                state.buttonState = pressed && released ? FramePressState.PressedAndReleased
                    : pressed ? FramePressState.Pressed
                    : released ? FramePressState.Released
                    : FramePressState.NotChanged;
            }
            return m_MouseState;
        }

        protected virtual void ProcessMove(PointerEventData pointerEvent)
        {
            HandlePointerExitAndEnter(pointerEvent, pointerEvent.pointerCurrentRaycast.gameObject);
        }

        /// <summary>A moving pointer with a drag target is dragging, and its target gets OnDrag.</summary>
        protected virtual void ProcessDrag(PointerEventData pointerEvent)
        {
            if (pointerEvent.pointerDrag == null || pointerEvent.delta == Vector2.zero)
                return;
            // Unity first waits for movement past the drag threshold and sends OnBeginDrag. This
            // stub marks the pointer as dragging and sends OnDrag on any movement.
            pointerEvent.dragging = true;
            ExecuteEvents.Execute(pointerEvent.pointerDrag, pointerEvent, ExecuteEvents.dragHandler);
        }

        /// <summary>Pointers leave what they hover, and the selection is cleared.</summary>
        protected void ClearSelection()
        {
            BaseEventData data = GetBaseEventData();
            if (m_MouseState != null)
            {
                foreach (ButtonState state in m_MouseState.states)
                    HandlePointerExitAndEnter(state.eventData.buttonData, null);
                m_MouseState = null;
            }
            eventSystem.SetSelectedGameObject(null, data);
        }

        /// <summary>Clears the selection when the object under the pointer is not (inside) the selected one.</summary>
        protected void DeselectIfSelectionChanged(GameObject currentOverGo, BaseEventData pointerEvent)
        {
            GameObject selectHandlerGO = ExecuteEvents.GetEventHandler<ISelectHandler>(currentOverGo);
            if (selectHandlerGO != eventSystem.currentSelectedGameObject)
                eventSystem.SetSelectedGameObject(null, pointerEvent);
        }
    }
}
