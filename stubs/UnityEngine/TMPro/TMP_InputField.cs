// Stand-in for TextMesh Pro's TMP_InputField: holds the text (a change invokes onValueChanged); select and deselect events
// reach onSelect and onDeselect. While it is selected and interactable, the text typed on the keyboard
// (Input.inputString) is added to it, the first typing after a select replacing the whole text, as a field that selects
// all on focus does; there is no other editing. As a focused field does, it uses every update event then, so no move or
// submit reaches the menus' navigation: arrows and the stick keep it selected. Return or keypad Enter let go while it is
// selected (the edge on which the menus take Submit) invokes onSubmit; Escape let go (their Cancel edge) cancels the
// editing: wasCanceled is set (until the next select) and onSubmit is invoked.
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_InputField : Selectable, ISelectHandler, IDeselectHandler, IUpdateSelectedHandler
    {
        [System.Serializable]
        public class OnChangeEvent : UnityEvent<string> { }
        [System.Serializable]
        public class SubmitEvent : UnityEvent<string> { }
        [System.Serializable]
        public class SelectionEvent : UnityEvent<string> { }

        private string m_Text = string.Empty;
        private bool m_AllSelected;

        public OnChangeEvent onValueChanged { get; set; } = new OnChangeEvent();
        public SubmitEvent onSubmit { get; set; } = new SubmitEvent();
        public SelectionEvent onSelect { get; set; } = new SelectionEvent();
        public SelectionEvent onDeselect { get; set; } = new SelectionEvent();

        /// <summary>True when editing ended with cancel (Escape), until the next select.</summary>
        public bool wasCanceled { get; private set; }

        public string text
        {
            get { return m_Text; }
            set
            {
                string v = value ?? string.Empty;
                if (v == m_Text)
                    return;
                m_Text = v;
                onValueChanged.Invoke(m_Text);
            }
        }

        public void OnSelect(BaseEventData eventData) { m_AllSelected = true; wasCanceled = false; onSelect.Invoke(m_Text); }
        public void OnDeselect(BaseEventData eventData) { onDeselect.Invoke(m_Text); }

        public void OnUpdateSelected(BaseEventData eventData)
        {
            if (!IsActive() || !IsInteractable())
                return;
            eventData.Use();
            if (UnityEngine.Input.GetKeyUp(UnityEngine.KeyCode.Escape))
            {
                wasCanceled = true;
                onSubmit.Invoke(m_Text);
                return;
            }
            if (UnityEngine.Input.GetKeyUp(UnityEngine.KeyCode.Return) || UnityEngine.Input.GetKeyUp(UnityEngine.KeyCode.KeypadEnter))
            {
                onSubmit.Invoke(m_Text);
                return;
            }
            string typed = UnityEngine.Input.inputString;
            if (typed.Length == 0)
                return;
            text = m_AllSelected ? typed : m_Text + typed;
            m_AllSelected = false;
        }
    }
}
