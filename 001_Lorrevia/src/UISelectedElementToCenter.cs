/*
 * Raises OnSelected when this object gains selection while the pointer is not over it, so
 * selection made through a hovered pointer does not trigger it.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

public class UISelectedElementToCenter : MonoBehaviour, ISelectHandler, IPointerEnterHandler, IPointerExitHandler
{
	public event System.Action OnSelected;
	
	private bool hovered;
	
	public void OnPointerEnter(PointerEventData evd)
	{
		hovered = true;
	}

	public void OnPointerExit(PointerEventData evd)
	{
		hovered = false;
	}
	
	public void OnSelect(BaseEventData evd)
	{
		if (!hovered)
		{
			if (OnSelected != null)
			{
				OnSelected ();
			}
		}
	}
}
