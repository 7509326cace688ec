// Stand-in for UnityEngine.GameObject: holds components and a Transform; activation sends the Unity messages.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public partial class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal int sceneHandle;
        bool activeFlag = true;
        internal Transform cachedTransform;
        internal bool activeFlagInternal { get { return activeFlag; } set { activeFlag = value; } }

        public GameObject() : this("New Game Object") { }

        public GameObject(string name) : this(name, true) { }

        public GameObject(string name, params Type[] components) : this(name, true)
        {
            foreach (Type t in components) AddComponent(t);
        }

        internal GameObject(string name, bool register)
        {
            this.name = name;
            sceneHandle = SceneManagement.SceneManager.ActiveHandle;
            cachedTransform = (Transform)ObjectModel.Attach(this, typeof(Transform));
            ObjectModel.Register(this);
        }

        public Transform transform { get { return cachedTransform; } }
        public GameObject gameObject { get { return this; } }
        public SceneManagement.Scene scene { get { return SceneManagement.SceneManager.SceneOf(transform.root.gameObject.sceneHandle); } }

        /// <summary>
        /// Any string is accepted here, whereas Unity throws when a tag is set that is not defined
        /// in the project.
        /// </summary>
        public string tag { get; set; } = "Untagged";
        public bool CompareTag(string tag) { return this.tag == tag; }
        public int layer { get; set; }
        public bool isStatic { get; set; }

        public bool activeSelf { get { return activeFlag; } }

        public bool activeInHierarchy
        {
            get
            {
                if (destroyed) return false;
                for (Transform t = transform; t != null; t = t.parent)
                    if (!t.gameObject.activeFlag) return false;
                return true;
            }
        }

        public void SetActive(bool value)
        {
            if (activeFlag == value || destroyed) return;
            bool parentActive = transform.parent == null || transform.parent.gameObject.activeInHierarchy;
            if (!parentActive) { activeFlag = value; return; }
            activeFlag = value;
            if (value) ObjectModel.Activate(this);
            else ObjectModel.Deactivate(this);
        }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

        public Component AddComponent(Type componentType)
        {
            int before = components.Count;
            Component c = ObjectModel.Attach(this, componentType);
            if (activeInHierarchy)
                foreach (Component added in components.GetRange(before, components.Count - before))
                    ObjectModel.Awaken(added);
            return c;
        }

        public T GetComponent<T>()
        {
            foreach (Component c in components)
                if (c is T t && !c.destroyed) return t;
            return default(T);
        }

        internal Component GetComponent(Type type)
        {
            foreach (Component c in components)
                if (type.IsInstanceOfType(c) && !c.destroyed) return c;
            return null;
        }

        public T[] GetComponents<T>()
        {
            List<T> list = new List<T>();
            Collect(list, false, true);
            return list.ToArray();
        }

        void Collect<T>(List<T> list, bool recurse, bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy) return;
            foreach (Component c in components)
                if (c is T t && !c.destroyed) list.Add(t);
            if (!recurse) return;
            for (int i = 0; i < transform.childCount; i++)
                transform.GetChild(i).gameObject.Collect(list, true, includeInactive);
        }

        public T GetComponentInChildren<T>() { return GetComponentInChildren<T>(false); }

        public T GetComponentInChildren<T>(bool includeInactive)
        {
            T[] all = GetComponentsInChildren<T>(includeInactive);
            return all.Length > 0 ? all[0] : default(T);
        }

        public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            List<T> list = new List<T>();
            Collect(list, true, includeInactive);
            return list.ToArray();
        }

        public T GetComponentInParent<T>()
        {
            T[] all = GetComponentsInParent<T>(false);
            return all.Length > 0 ? all[0] : default(T);
        }

        T[] GetComponentsInParent<T>(bool includeInactive)
        {
            List<T> list = new List<T>();
            for (Transform t = transform; t != null; t = t.parent)
                t.gameObject.Collect(list, false, includeInactive);
            return list.ToArray();
        }

        public static GameObject Find(string name)
        {
            foreach (GameObject go in ObjectModel.AllGameObjects())
            {
                if (!go.activeInHierarchy) continue;
                if (name.Contains("/"))
                {
                    string path = name.TrimStart('/');
                    int slash = path.IndexOf('/');
                    if (go.transform.parent == null && go.name == path.Substring(0, slash))
                    {
                        Transform found = go.transform.Find(path.Substring(slash + 1));
                        if (found != null && found.gameObject.activeInHierarchy) return found.gameObject;
                    }
                }
                else if (go.name == name) return go;
            }
            return null;
        }

        public void SendMessage(string methodName, SendMessageOptions options) { SendMessage(methodName, null, options); }

        public void SendMessage(string methodName, object value, SendMessageOptions options)
        {
            if (!ObjectModel.SendMessageTo(this, methodName, value) && options == SendMessageOptions.RequireReceiver)
                Debug.LogError("SendMessage " + methodName + " has no receiver!");
        }

        public void BroadcastMessage(string methodName, SendMessageOptions options)
        {
            bool any = false;
            List<GameObject> targets = new List<GameObject>();
            ObjectModel.Descendants(this, targets);
            foreach (GameObject go in targets)
                if (go.activeInHierarchy) any |= ObjectModel.SendMessageTo(go, methodName, null);
            if (!any && options == SendMessageOptions.RequireReceiver)
                Debug.LogError("BroadcastMessage " + methodName + " has no receiver!");
        }
    }
}
