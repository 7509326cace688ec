/*
 * Raises OnSelection each time the EventSystem selects this object. The handler is virtual so
 * subclasses can extend it.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;

public class UISelectionNotifier : MonoBehaviour, ISelectHandler
{
    public event Action OnSelection;
	
    public virtual void OnSelect (BaseEventData evd)
	{
		if (OnSelection != null)
		{
			OnSelection.Invoke ();
		}
	}
}
