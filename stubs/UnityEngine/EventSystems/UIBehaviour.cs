// Stand-in for UnityEngine.EventSystems.UIBehaviour: base of the UI components, with the messages they override.
namespace UnityEngine.EventSystems
{
    public abstract class UIBehaviour : MonoBehaviour
    {
        protected virtual void Awake() { }
        protected virtual void OnEnable() { }
        protected virtual void OnDisable() { }

        public virtual bool IsActive() { return enabled && gameObject.activeInHierarchy; }
    }
}
