// Stand-in for UnityEngine.Component: a part of a GameObject; lookups forward to its GameObject.
namespace UnityEngine
{
    public partial class Component : Object
    {
        internal GameObject attachedObject;

        public GameObject gameObject { get { return attachedObject; } }
        public Transform transform { get { return attachedObject?.transform; } }

        public bool CompareTag(string tag) { return attachedObject.CompareTag(tag); }

        public T GetComponent<T>() { return attachedObject.GetComponent<T>(); }
        public T[] GetComponents<T>() { return attachedObject.GetComponents<T>(); }
        public T GetComponentInChildren<T>() { return attachedObject.GetComponentInChildren<T>(); }
        public T GetComponentInChildren<T>(bool includeInactive) { return attachedObject.GetComponentInChildren<T>(includeInactive); }
        public T[] GetComponentsInChildren<T>() { return attachedObject.GetComponentsInChildren<T>(); }
        public T[] GetComponentsInChildren<T>(bool includeInactive) { return attachedObject.GetComponentsInChildren<T>(includeInactive); }
        public T GetComponentInParent<T>() { return attachedObject.GetComponentInParent<T>(); }

        public void SendMessage(string methodName, SendMessageOptions options) { attachedObject.SendMessage(methodName, options); }
    }

    public enum SendMessageOptions
    {
        RequireReceiver = 0,
        DontRequireReceiver = 1
    }
}
