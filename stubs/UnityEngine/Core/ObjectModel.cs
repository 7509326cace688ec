// Stand-in internals for the Unity object model: registry of live objects, message dispatch by reflection, activation, destruction and cloning.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    internal static class ObjectModel
    {
        internal static readonly List<GameObject> gameObjects = new List<GameObject>();
        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        // Set while EngineLoop.Reset destroys everything: the registries are cleared as a whole after it.
        internal static bool clearing;
        static readonly Dictionary<Type, Dictionary<string, MethodInfo>> messageCache = new Dictionary<Type, Dictionary<string, MethodInfo>>();
        const BindingFlags InstanceAll = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        internal static void Register(GameObject go) { gameObjects.Add(go); }

        internal static GameObject[] AllGameObjects() { return gameObjects.ToArray(); }

        internal static object New(Type type)
        {
            return Activator.CreateInstance(type, true);
        }

        internal static IEnumerable<Object> FindAll(Type type)
        {
            foreach (GameObject go in AllGameObjects())
            {
                if (go.destroyed || !go.activeInHierarchy) continue;
                if (type.IsInstanceOfType(go)) yield return go;
                foreach (Component c in go.components.ToArray())
                    if (!c.destroyed && type.IsInstanceOfType(c)) yield return c;
            }
        }

        // ---- messages ----

        internal static MethodInfo FindMessage(Type type, string name, int parameterCount = 0)
        {
            if (!messageCache.TryGetValue(type, out Dictionary<string, MethodInfo> table))
                messageCache[type] = table = new Dictionary<string, MethodInfo>();
            string key = parameterCount == 0 ? name : name + "/" + parameterCount;
            if (table.TryGetValue(key, out MethodInfo found)) return found;
            for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject) && t != typeof(object); t = t.BaseType)
            {
                foreach (MethodInfo m in t.GetMethods(InstanceAll))
                    if (m.Name == name && m.GetParameters().Length == parameterCount && !m.IsGenericMethodDefinition) { found = m; break; }
                if (found != null) break;
            }
            table[key] = found;
            return found;
        }

        internal static object Invoke(Object target, MethodInfo method, object[] args)
        {
            try
            {
                object result = method.Invoke(target, args);
                if (result is IEnumerator routine && target is MonoBehaviour mb) Coroutines.Start(mb, routine);
                return result;
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e);
                return null;
            }
        }

        internal static void Send(Object target, string message)
        {
            MethodInfo m = FindMessage(target.GetType(), message);
            if (m != null) Invoke(target, m, null);
        }

        internal static object CallByName(Object target, string methodName, object value, out bool found)
        {
            found = false;
            for (Type t = target.GetType(); t != null && t != typeof(object); t = t.BaseType)
            {
                foreach (MethodInfo m in t.GetMethods(InstanceAll))
                {
                    if (m.Name != methodName || m.IsGenericMethodDefinition) continue;
                    ParameterInfo[] ps = m.GetParameters();
                    if (ps.Length == 0) { found = true; return Invoke(target, m, null); }
                    if (ps.Length == 1 && (value == null ? !ps[0].ParameterType.IsValueType : ps[0].ParameterType.IsInstanceOfType(value)))
                    {
                        found = true;
                        return Invoke(target, m, new[] { value });
                    }
                }
            }
            return null;
        }

        internal static bool SendMessageTo(GameObject go, string methodName, object value)
        {
            bool any = false;
            foreach (Component c in go.components.ToArray())
            {
                if (c is MonoBehaviour && !c.destroyed)
                {
                    CallByName(c, methodName, value, out bool found);
                    any |= found;
                }
            }
            return any;
        }

        // ---- components and activation ----

        internal static Component Attach(GameObject go, Type type)
        {
            if (type == null || !typeof(Component).IsAssignableFrom(type) || type.IsAbstract)
                throw new ArgumentException("AddComponent: type " + type + " is not a component type");
            if (type.IsDefined(typeof(DisallowMultipleComponent), true) && go.GetComponent(type) != null)
            {
                Debug.LogWarning("Can't add component '" + type.Name + "' because it is already there");
                return null;
            }
            foreach (RequireComponent req in type.GetCustomAttributes(typeof(RequireComponent), true))
                if (req.m_Type0 != null && go.GetComponent(req.m_Type0) == null) Attach(go, req.m_Type0);
            Transform old = go.transform;
            if (typeof(Transform).IsAssignableFrom(type) && old != null)
            {
                if (type.IsInstanceOfType(old)) return old;
                Transform replacement = (Transform)New(type);
                replacement.attachedObject = go;
                replacement.localPosition = old.localPosition;
                replacement.localRotation = old.localRotation;
                replacement.localScale = old.localScale;
                replacement.parentTransform = old.parentTransform;
                if (old.parentTransform != null) old.parentTransform.children[old.parentTransform.children.IndexOf(old)] = replacement;
                foreach (Transform child in old.children) { child.parentTransform = replacement; replacement.children.Add(child); }
                go.components[go.components.IndexOf(old)] = replacement;
                go.cachedTransform = replacement;
                old.destroyed = true;
                return replacement;
            }
            Component c = (Component)New(type);
            c.attachedObject = go;
            go.components.Add(c);
            if (c is MonoBehaviour mb) behaviours.Add(mb);
            return c;
        }

        internal static void Awaken(Component c)
        {
            if (!(c is MonoBehaviour mb) || mb.destroyed || mb.awoken) return;
            mb.awoken = true;
            Send(mb, "Awake");
            if (!mb.destroyed && mb.enabled && mb.gameObject.activeInHierarchy) Send(mb, "OnEnable");
        }

        internal static void Enable(Behaviour b)
        {
            if (!(b is MonoBehaviour mb)) return;
            if (!mb.awoken) Awaken(mb);
            else Send(mb, "OnEnable");
        }

        internal static void Activate(GameObject go)
        {
            foreach (Component c in go.components.ToArray())
            {
                if (c.destroyed || !(c is MonoBehaviour mb)) continue;
                if (!mb.awoken) Awaken(mb);
                else if (mb.enabled) Send(mb, "OnEnable");
                if (!go.activeInHierarchy) return;
            }
            foreach (Transform child in go.transform.children.ToArray())
                if (child.gameObject.activeSelf && !child.gameObject.destroyed) Activate(child.gameObject);
        }

        internal static void Deactivate(GameObject go)
        {
            foreach (Component c in go.components.ToArray())
            {
                if (c.destroyed || !(c is MonoBehaviour mb) || !mb.awoken) continue;
                if (mb.enabled) Send(mb, "OnDisable");
                Coroutines.Stop(mb, r => true);
            }
            foreach (Transform child in go.transform.children.ToArray())
                if (child.gameObject.activeSelf && !child.gameObject.destroyed) Deactivate(child.gameObject);
        }

        internal static void Descendants(GameObject go, List<GameObject> into)
        {
            into.Add(go);
            foreach (Transform child in go.transform.children) Descendants(child.gameObject, into);
        }

        // ---- destruction ----

        internal static void DestroyNow(Object obj)
        {
            if (ReferenceEquals(obj, null) || obj.destroyed) return;
            if (obj is GameObject go)
            {
                DestroyTree(go, go.activeInHierarchy);
                Transform p = go.transform.parentTransform;
                if (p != null) p.children.Remove(go.transform);
            }
            else if (obj is Transform)
                Debug.LogError("Can't destroy Transform component of '" + obj.name + "'. If you want to destroy the game object, please call 'Destroy' on the game object instead.");
            else if (obj is Component c)
            {
                DestroyComponent(c, c.gameObject.activeInHierarchy);
                c.gameObject.components.Remove(c);
            }
            else
            {
                if (obj is ScriptableObject)
                {
                    Send(obj, "OnDisable");
                    Send(obj, "OnDestroy");
                }
                obj.destroyed = true;
            }
        }

        static void DestroyComponent(Component c, bool wasActive)
        {
            if (c.destroyed) return;
            if (c is MonoBehaviour mb)
            {
                if (mb.awoken)
                {
                    if (wasActive && mb.enabled) Send(mb, "OnDisable");
                    Send(mb, "OnDestroy");
                }
                Coroutines.Stop(mb, r => true);
                if (!clearing) behaviours.Remove(mb);
            }
            c.destroyed = true;
        }

        static void DestroyTree(GameObject go, bool wasActive)
        {
            if (go.destroyed) return;
            foreach (Component c in go.components.ToArray())
                if (!(c is Transform)) DestroyComponent(c, wasActive);
            foreach (Transform child in go.transform.children.ToArray())
                DestroyTree(child.gameObject, wasActive && child.gameObject.activeSelf);
            go.transform.destroyed = true;
            go.destroyed = true;
            if (!clearing) gameObjects.Remove(go);
        }

        // ---- cloning (Instantiate) ----

        internal static Object Clone(Object original, Transform parent, bool worldStays, Vector3? position, Quaternion? rotation)
        {
            if (ReferenceEquals(original, null) || original.destroyed)
                throw new ArgumentException("The Object you want to instantiate is null.");
            if (original is GameObject || original is Component)
            {
                GameObject src = original as GameObject ?? ((Component)original).gameObject;
                Dictionary<Object, Object> map = new Dictionary<Object, Object>();
                GameObject root = CloneStructure(src, map);
                root.name = src.name + "(Clone)";
                foreach (KeyValuePair<Object, Object> pair in map)
                    if (pair.Key is Component from && !(from is Transform)) CopyFields(from, pair.Value, map);
                Transform rt = root.transform;
                if (parent != null)
                {
                    rt.parentTransform = parent;
                    parent.children.Add(rt);
                }
                else root.sceneHandle = SceneManagement.SceneManager.ActiveHandle;
                if (position.HasValue)
                {
                    rt.position = position.Value;
                    rt.rotation = rotation.Value;
                }
                else if (parent == null || worldStays)
                {
                    rt.position = src.transform.position;
                    rt.rotation = src.transform.rotation;
                }
                if (root.activeInHierarchy) Activate(root);
                return map[original];
            }
            Object copy = (Object)New(original.GetType());
            CopyFields(original, copy, new Dictionary<Object, Object> { { original, copy } });
            copy.name = original.name + "(Clone)";
            return copy;
        }

        static GameObject CloneStructure(GameObject src, Dictionary<Object, Object> map)
        {
            GameObject go = new GameObject(src.name, false);
            go.activeFlagInternal = src.activeSelf;
            go.tag = src.tag;
            go.layer = src.layer;
            go.isStatic = src.isStatic;
            go.hideFlags = src.hideFlags;
            map[src] = go;
            foreach (Component c in src.components)
            {
                if (c.destroyed) continue;
                Component copy = c is Transform ? Attach(go, c.GetType()) : Attach(go, c.GetType());
                if (copy == null) continue;
                if (c is Transform t)
                {
                    copy = go.transform;
                    go.transform.localPosition = t.localPosition;
                    go.transform.localRotation = t.localRotation;
                    go.transform.localScale = t.localScale;
                }
                map[c] = copy;
            }
            foreach (Transform child in src.transform.children)
            {
                if (child.gameObject.destroyed) continue;
                GameObject cc = CloneStructure(child.gameObject, map);
                cc.transform.parentTransform = go.transform;
                go.transform.children.Add(cc.transform);
            }
            return go;
        }

        static void CopyFields(Object from, Object to, Dictionary<Object, Object> map)
        {
            for (Type t = from.GetType(); t != null && t != typeof(object); t = t.BaseType)
            {
                bool engine = t.Assembly == typeof(Object).Assembly;
                if (engine && IsCoreType(t))
                {
                    if (t == typeof(Behaviour)) ((Behaviour)to).enabledInternal = ((Behaviour)from).enabledInternal;
                    if (t == typeof(Object) && !(from is Component)) to.name = from.name;
                    continue;
                }
                foreach (FieldInfo f in t.GetFields(InstanceAll))
                    if (engine ? !f.IsLiteral : SerializedFields.IsSerialized(f))
                        f.SetValue(to, CopyValue(f.GetValue(from), map, 0));
            }
        }

        static bool IsCoreType(Type t)
        {
            return t == typeof(Object) || t == typeof(Component) || t == typeof(Behaviour) || t == typeof(MonoBehaviour)
                || t == typeof(Transform) || t == typeof(GameObject) || t == typeof(ScriptableObject);
        }

        static object CopyValue(object value, Dictionary<Object, Object> map, int depth)
        {
            if (value == null) return null;
            if (value is Object o) return map.TryGetValue(o, out Object mapped) ? mapped : o;
            Type type = value.GetType();
            if (type.IsPrimitive || type.IsEnum || value is string || depth > 8) return value;
            if (value is Array array)
            {
                Array copy = Array.CreateInstance(type.GetElementType(), array.Length);
                for (int i = 0; i < array.Length; i++) copy.SetValue(CopyValue(array.GetValue(i), map, depth + 1), i);
                return copy;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                IList copy = (IList)Activator.CreateInstance(type);
                foreach (object item in (IList)value) copy.Add(CopyValue(item, map, depth + 1));
                return copy;
            }
            if (!type.IsDefined(typeof(SerializableAttribute), false)) return value;
            // An engine class keeps its serialized state in all its fields but the [NonSerialized] ones (runtime listeners).
            object clone = type.IsValueType ? value : Activator.CreateInstance(type, true);
            for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(InstanceAll))
                    if (t.Assembly == typeof(Object).Assembly ? !f.IsLiteral && !f.IsDefined(typeof(NonSerializedAttribute), false) : SerializedFields.IsSerialized(f)) f.SetValue(clone, CopyValue(f.GetValue(value), map, depth + 1));
            return clone;
        }
    }
}
