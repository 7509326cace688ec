/*
 * A pointer input module that drives the UI from the game's InputManager menu group for submit,
 * cancel and navigation, and from the mouse. It activates when any of those inputs occurred this
 * frame. Each Process sends an update-selected event, then a move, then submit or cancel, with
 * each later stage running only if no earlier one was used, and finishes with mouse handling.
 * Hovering over a navigable Selectable selects it, and mouse hover and drags are handled only
 * while the cursor is visible.
 */
using Lorrevia.Input;
using UnityEngine;

namespace UnityEngine.EventSystems
{
	[AddComponentMenu("Event/Milk Input Module")]
	public class MilkInputModule : PointerInputModule
	{
		/// <summary>
		/// The previous and current mouse positions, shifted in UpdateModule. Their difference
		/// detects mouse movement in ShouldActivateModule.
		/// </summary>
		private Vector2 m_LastMousePosition;
		private Vector2 m_MousePosition;
		[SerializeField]
		private float m_InputActionsPerSecond = 10f;
		[SerializeField]
		private float m_RepeatDelay = 0.5f;
		/// <summary>
		/// When true, each mouse press calls DeselectIfSelectionChanged.
		/// </summary>
		[SerializeField]
		private bool deselectIfNothingHovered = false;

		protected MilkInputModule()
		{ }

		public float inputActionsPerSecond
		{
			get
			{
				return m_InputActionsPerSecond;
			}
			set
			{
				m_InputActionsPerSecond = value;
			}
		}

		public float repeatDelay
		{
			get
			{
				return m_RepeatDelay;
			}
			set
			{
				m_RepeatDelay = value;
			}
		}

		public override void UpdateModule()
		{
			m_LastMousePosition = m_MousePosition;
			m_MousePosition = Input.mousePosition;
		}

		public override bool IsModuleSupported()
		{
			return true;
		}

		/// <summary>
		/// Activates when the base allows it and any of these happened: submit or cancel released,
		/// menu movement, mouse moved, the first touch began, or the left button was pressed.
		/// </summary>
		public override bool ShouldActivateModule()
		{
			if (!base.ShouldActivateModule())
				return false;

			bool shouldActivate = false;
			
			shouldActivate |= InputManager.Instance.MenuGroup.IsReleased((int)InputManager.MenuInputCodes.Submit);
			shouldActivate |= InputManager.Instance.MenuGroup.IsReleased((int)InputManager.MenuInputCodes.Cancel);

			shouldActivate |= InputManager.MenuMovement() != Vector2.zero;
			shouldActivate |= (m_MousePosition - m_LastMousePosition).sqrMagnitude > 0f;
			shouldActivate |= Input.touchCount > 0 && Input.GetTouch(0).phase == TouchPhase.Began;

			shouldActivate |= Input.GetMouseButtonDown(0);

			return shouldActivate;
		}

		public override void ActivateModule()
		{
			base.ActivateModule();
			// Both positions are reset so the first active frame sees no mouse movement.
			m_MousePosition = Input.mousePosition;
			m_LastMousePosition = Input.mousePosition;

			// Keeps the existing selection, falling back to the EventSystem's first selected
			// object.
			var toSelect = eventSystem.currentSelectedGameObject;

			if (toSelect == null)
			{
				toSelect = eventSystem.firstSelectedGameObject;
			}

			eventSystem.SetSelectedGameObject(toSelect, GetBaseEventData());
		}

		public override void DeactivateModule()
		{
			base.DeactivateModule();
			ClearSelection();
		}

		public override void Process()
		{
			// Each stage runs only if no earlier one used its event, so navigation does not also
			// submit in the same frame.
			bool usedEvent = SendUpdateEventToSelectedObject();
			if (eventSystem.sendNavigationEvents)
			{
				if (!usedEvent)
					usedEvent |= SendMoveEventToSelectedObject();
				if (!usedEvent)
					SendSubmitEventToSelectedObject();
			}
			ProcessMouseEvent();
		}
		protected bool SendSubmitEventToSelectedObject()
		{
			if (eventSystem.currentSelectedGameObject == null)
				return false;

			BaseEventData data = GetBaseEventData();

			// Submit and cancel can both fire in the same frame. The return value is whether
			// either used the shared event data.
			if (InputManager.Instance.MenuGroup.IsReleased((int)InputManager.MenuInputCodes.Submit))
			{
				ExecuteEvents.Execute(eventSystem.currentSelectedGameObject, data, ExecuteEvents.submitHandler);
			}
			
			if (InputManager.Instance.MenuGroup.IsReleased((int)InputManager.MenuInputCodes.Cancel))
			{ 
				ExecuteEvents.Execute(eventSystem.currentSelectedGameObject, data, ExecuteEvents.cancelHandler);
			}

			return data.used;
		}

		/// <summary>
		/// Calculate and send a move event to the current selected object.
		/// </summary>
		/// <returns>If the move event was used by the selected object.</returns>
		protected bool SendMoveEventToSelectedObject()
		{
			Vector2 dir = Vector2.zero;

			// Only one direction per frame, checked in the order up, down, right, left.
			if (InputManager.MenuUpRepeat())
			{
				dir = Vector2.up;
			}
			else if (InputManager.MenuDownRepeat())
			{
				dir = Vector2.down;
			}
			else if (InputManager.MenuRightRepeat())
			{
				dir = Vector2.right;
			}
			else if (InputManager.MenuLeftRepeat())
			{
				dir = Vector2.left;
			}

			if (dir == Vector2.zero)
				return false;
			
			// The unit direction has magnitude 1, which clears the 0.6 dead zone, so any chosen
			// direction yields a move.
			const float moveDeadZone = 0.6f;

			var axisEventData = GetAxisEventData(dir.x, dir.y, moveDeadZone);

			ExecuteEvents.Execute(eventSystem.currentSelectedGameObject, axisEventData, ExecuteEvents.moveHandler);

			return axisEventData.used;
		}

		protected void ProcessMouseEvent()
		{
			ProcessMouseEvent(0);
		}

		protected void ProcessMouseEvent(int id)
		{
			var mouseData = GetMousePointerEventData(id);
			var leftButtonData = mouseData.GetButtonState(PointerEventData.InputButton.Left).eventData;

			// Presses for all three buttons are always handled. Hover and drag run only while the
			// cursor is visible, so a hidden cursor can click but cannot hover-select or drag.
			bool visible = Cursor.visible;

			// Process the first mouse button fully
			ProcessMousePress(leftButtonData);
			if (visible)
			{
				ProcessMove(leftButtonData.buttonData);
				ProcessDrag(leftButtonData.buttonData);
			}
			// Now process right / middle clicks
			ProcessMousePress(mouseData.GetButtonState(PointerEventData.InputButton.Right).eventData);
			if(visible)
				ProcessDrag(mouseData.GetButtonState(PointerEventData.InputButton.Right).eventData.buttonData);
			ProcessMousePress(mouseData.GetButtonState(PointerEventData.InputButton.Middle).eventData);
			if (visible)
				ProcessDrag(mouseData.GetButtonState(PointerEventData.InputButton.Middle).eventData.buttonData);

			// The scroll goes to the nearest scroll handler above the left-button raycast target.
			if (!Mathf.Approximately(leftButtonData.buttonData.scrollDelta.sqrMagnitude, 0.0f))
			{
				var scrollHandler = ExecuteEvents.GetEventHandler<IScrollHandler>(leftButtonData.buttonData.pointerCurrentRaycast.gameObject);
				ExecuteEvents.ExecuteHierarchy(scrollHandler, leftButtonData.buttonData, ExecuteEvents.scrollHandler);
			}
		}

		/// <summary>
		/// The last raycast target. Enter and exit events are sent only when it changes.
		/// </summary>
		GameObject lastHoveredGO;

		protected override void ProcessMove(PointerEventData pointerEvent)
		{
			var targetGO = pointerEvent.pointerCurrentRaycast.gameObject;

			if (targetGO != lastHoveredGO)
			{
				lastHoveredGO = targetGO;
				HandlePointerExitAndEnterSelect(pointerEvent, targetGO);
			}
		}
		
		/// <summary>
		/// Exit goes from the old target up to the common root, and enter goes from the new target
		/// up to the common root. Each navigable Selectable on the enter path is selected in turn,
		/// child first, so among nested ones the highest below the root ends up selected.
		/// </summary>
		protected void HandlePointerExitAndEnterSelect(PointerEventData currentPointerData, GameObject newEnterTarget)
		{
			if (currentPointerData.pointerEnter == newEnterTarget)
				return;

			var commonRoot = FindCommonRoot(currentPointerData.pointerEnter, newEnterTarget);

			if (currentPointerData.pointerEnter != null)
			{
				// send exit handler call to all elements in the chain
				// until we reach the new target, or null!
				for (var t = currentPointerData.pointerEnter.transform; t != null; t = t.parent)
				{
					// if we reach the common root break out!
					if (commonRoot != null && commonRoot.transform == t)
						break;

					ExecuteEvents.Execute(t.gameObject, currentPointerData, ExecuteEvents.pointerExitHandler);
				}
			}

			if (newEnterTarget != null)
			{
				// send enter handler call to all elements in the chain
				// until we reach the new target, or null!
				for (var t = newEnterTarget.transform; t != null && t.gameObject != commonRoot; t = t.parent)
				{
					ExecuteEvents.Execute(t.gameObject, currentPointerData, ExecuteEvents.pointerEnterHandler);

					UnityEngine.UI.Selectable selectable = t.GetComponent<UnityEngine.UI.Selectable>();

					//selecting everything is too much
					//rather just update the selected obj when hovering over a selectable that can be navigated to
					if(selectable != null && selectable.navigation.mode != UnityEngine.UI.Navigation.Mode.None)
					eventSystem.SetSelectedGameObject(t.gameObject);
				}
			}

			currentPointerData.pointerEnter = newEnterTarget;
		}
		protected bool SendUpdateEventToSelectedObject()
		{
			if (eventSystem.currentSelectedGameObject == null)
				return false;

			var data = GetBaseEventData();
			ExecuteEvents.Execute(eventSystem.currentSelectedGameObject, data, ExecuteEvents.updateSelectedHandler);
			return data.used;
		}

		/// <summary>
		/// On a press, click state is reset and pointer-down is sent up the hierarchy, with a click
		/// handler as the fallback. Another press on the same handler within 0.3 s raises
		/// clickCount; for example, presses 0.2 s apart give 2.
		/// </summary>
		protected void ProcessMousePress(MouseButtonEventData data)
		{
			var pointerEvent = data.buttonData;
			var currentOverGo = pointerEvent.pointerCurrentRaycast.gameObject;

			const float doubleClickPeriod = 0.3f;
			
			// PointerDown notification
			if (data.PressedThisFrame())
			{
				pointerEvent.eligibleForClick = true;
				pointerEvent.delta = Vector2.zero;
				pointerEvent.dragging = false;
				pointerEvent.useDragThreshold = true;
				pointerEvent.pressPosition = pointerEvent.position;
				pointerEvent.pointerPressRaycast = pointerEvent.pointerCurrentRaycast;

				if (deselectIfNothingHovered)
					DeselectIfSelectionChanged(currentOverGo, pointerEvent);

				// search for the control that will receive the press
				// if we can't find a press handler set the press
				// handler to be what would receive a click.
				var newPressed = ExecuteEvents.ExecuteHierarchy(currentOverGo, pointerEvent, ExecuteEvents.pointerDownHandler);

				// didnt find a press handler... search for a click handler
				if (newPressed == null)
					newPressed = ExecuteEvents.GetEventHandler<IPointerClickHandler>(currentOverGo);

				float time = Time.unscaledTime;

				if (newPressed == pointerEvent.lastPress)
				{
					var diffTime = time - pointerEvent.clickTime;
					if (diffTime < doubleClickPeriod)
						++pointerEvent.clickCount;
					else
						pointerEvent.clickCount = 1;

					pointerEvent.clickTime = time;
				}
				else
				{
					pointerEvent.clickCount = 1;
				}

				pointerEvent.pointerPress = newPressed;
				pointerEvent.rawPointerPress = currentOverGo;

				pointerEvent.clickTime = time;

				// Save the drag handler as well
				pointerEvent.pointerDrag = ExecuteEvents.GetEventHandler<IDragHandler>(currentOverGo);

				if (pointerEvent.pointerDrag != null)
					ExecuteEvents.Execute(pointerEvent.pointerDrag, pointerEvent, ExecuteEvents.initializePotentialDrag);
			}

			// PointerUp notification
			if (data.ReleasedThisFrame())
			{
				ExecuteEvents.Execute(pointerEvent.pointerPress, pointerEvent, ExecuteEvents.pointerUpHandler);

				// see if we mouse up on the same element that we clicked on...
				var pointerUpHandler = ExecuteEvents.GetEventHandler<IPointerClickHandler>(currentOverGo);

				// PointerClick and Drop events
				if (pointerEvent.pointerPress == pointerUpHandler && pointerEvent.eligibleForClick)
				{
					ExecuteEvents.Execute(pointerEvent.pointerPress, pointerEvent, ExecuteEvents.pointerClickHandler);
				}
				else if (pointerEvent.pointerDrag != null && pointerEvent.dragging)
				{
					ExecuteEvents.ExecuteHierarchy(currentOverGo, pointerEvent, ExecuteEvents.dropHandler);
				}

				pointerEvent.eligibleForClick = false;
				pointerEvent.pointerPress = null;
				pointerEvent.rawPointerPress = null;

				if (pointerEvent.pointerDrag != null && pointerEvent.dragging)
					ExecuteEvents.Execute(pointerEvent.pointerDrag, pointerEvent, ExecuteEvents.endDragHandler);

				pointerEvent.dragging = false;
				pointerEvent.pointerDrag = null;

				// redo pointer enter / exit to refresh state
				// so that if we moused over something that ignored it before
				// due to having pressed on something else
				// it now gets it.
				if (currentOverGo != pointerEvent.pointerEnter)
				{
					HandlePointerExitAndEnter(pointerEvent, null);
					HandlePointerExitAndEnter(pointerEvent, currentOverGo);
				}
			}
		}
	}
}
