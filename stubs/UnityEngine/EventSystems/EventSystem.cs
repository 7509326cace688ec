// Stand-in for UnityEngine.EventSystems.EventSystem: tracks the selected object (sending deselect/select) and each frame runs its input modules.
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    public class EventSystem : UIBehaviour
    {
        static readonly List<EventSystem> systems = new List<EventSystem>();

        private GameObject m_CurrentSelected;
        private BaseInputModule m_CurrentInputModule;
        private BaseEventData m_DummyData;

        /// <summary>The first enabled event system, or null when none is enabled.</summary>
        public static EventSystem current { get { return systems.Count > 0 ? systems[0] : null; } }

        public GameObject firstSelectedGameObject { get; set; }
        public bool sendNavigationEvents { get; set; } = true;
        public bool alreadySelecting { get; private set; }
        public GameObject currentSelectedGameObject { get { return m_CurrentSelected; } }

        protected override void OnEnable()
        {
            base.OnEnable();
            systems.Add(this);
        }

        protected override void OnDisable()
        {
            if (m_CurrentInputModule != null)
            {
                m_CurrentInputModule.DeactivateModule();
                m_CurrentInputModule = null;
            }
            systems.Remove(this);
            base.OnDisable();
        }

        public void SetSelectedGameObject(GameObject selected)
        {
            if (m_DummyData == null)
                m_DummyData = new BaseEventData(this);
            m_DummyData.Reset();
            SetSelectedGameObject(selected, m_DummyData);
        }

        /// <summary>Sends deselect to the old selection and select to the new one; a call from inside a select handler is refused.</summary>
        public void SetSelectedGameObject(GameObject selected, BaseEventData pointer)
        {
            if (alreadySelecting)
            {
                Debug.LogError("Attempting to select " + selected + " while already selecting an object.");
                return;
            }
            alreadySelecting = true;
            try
            {
                if (selected == m_CurrentSelected)
                    return;
                ExecuteEvents.Execute(m_CurrentSelected, pointer, ExecuteEvents.deselectHandler);
                m_CurrentSelected = selected;
                ExecuteEvents.Execute(m_CurrentSelected, pointer, ExecuteEvents.selectHandler);
            }
            finally
            {
                alreadySelecting = false;
            }
        }

        /// <summary>Ticks the input modules on this object, switches to the first one that wants to be active, and lets the active one process.</summary>
        protected virtual void Update()
        {
            if (current != this)
                return;
            BaseInputModule[] modules = GetComponents<BaseInputModule>();
            foreach (BaseInputModule module in modules)
                module.UpdateModule();

            BaseInputModule next = null;
            foreach (BaseInputModule module in modules)
            {
                if (module.isActiveAndEnabled && module.IsModuleSupported() && module.ShouldActivateModule())
                {
                    next = module;
                    break;
                }
            }
            if (next == null && m_CurrentInputModule == null)
            {
                foreach (BaseInputModule module in modules)
                {
                    if (module.isActiveAndEnabled && module.IsModuleSupported())
                    {
                        next = module;
                        break;
                    }
                }
            }
            if (next != null && next != m_CurrentInputModule)
            {
                if (m_CurrentInputModule != null)
                    m_CurrentInputModule.DeactivateModule();
                m_CurrentInputModule = next;
                m_CurrentInputModule.ActivateModule();
                return;
            }
            if (m_CurrentInputModule != null)
                m_CurrentInputModule.Process();
        }
    }
}
