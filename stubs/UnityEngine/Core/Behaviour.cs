// Stand-in for UnityEngine.Behaviour: a component that can be enabled; enabling sends OnEnable/OnDisable.
namespace UnityEngine
{
    public partial class Behaviour : Component
    {
        bool enabledFlag = true;
        internal bool enabledInternal { get { return enabledFlag; } set { enabledFlag = value; } }

        public bool enabled
        {
            get { return enabledFlag; }
            set
            {
                if (enabledFlag == value) return;
                enabledFlag = value;
                if (destroyed || ReferenceEquals(attachedObject, null) || !attachedObject.activeInHierarchy) return;
                if (value) ObjectModel.Enable(this);
                else ObjectModel.Send(this, "OnDisable");
            }
        }

        public bool isActiveAndEnabled { get { return enabledFlag && !destroyed && attachedObject != null && attachedObject.activeInHierarchy; } }
    }
}
