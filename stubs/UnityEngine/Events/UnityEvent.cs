// Stand-in for UnityEngine.Events: UnityEvent/UnityEvent<T0> with runtime listeners and UnityAction delegates, and the
// persistent calls that a prefab sets up (a method by name on its target object, with a fixed or the event's argument).
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

    [Serializable]
    internal class PersistentCall
    {
        public GameObject target;
        public string methodName;
        public object argument;

        // The first component of the target (or the object itself) with a method of that name that takes the argument.
        internal void Invoke(object[] dynamicArgs)
        {
            if (!target) return;
            // Unity invokes the one object saved with the call. This stub uses the first matching
            // method among live components, then the GameObject itself.
            List<Object> owners = new List<Object>();
            foreach (Component c in target.components) if (!c.destroyed) owners.Add(c);
            owners.Add(target);
            foreach (Object owner in owners)
                for (Type t = owner.GetType(); t != null && t != typeof(object); t = t.BaseType)
                    foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (m.Name != methodName || m.IsGenericMethodDefinition) continue;
                        ParameterInfo[] ps = m.GetParameters();
                        object[] args;
                        if (argument != null && ps.Length == 1) args = new[] { Convert(argument, ps[0].ParameterType) };
                        else if (argument == null && ps.Length == dynamicArgs.Length) args = dynamicArgs;
                        else if (argument == null && ps.Length == 0) args = null;
                        else continue;
                        ObjectModel.Invoke(owner, m, args);
                        return;
                    }
            Debug.LogError("Event: no method " + methodName + " on " + target.name);
        }

        static object Convert(object value, Type type)
        {
            if (type.IsEnum) return value is string s ? Enum.Parse(type, s, true) : Enum.ToObject(type, value);
            return type.IsInstanceOfType(value) ? value : System.Convert.ChangeType(value, type, System.Globalization.CultureInfo.InvariantCulture);
        }
    }

    [Serializable]
    public abstract class UnityEventBase
    {
        [NonSerialized] internal readonly List<Delegate> listeners = new List<Delegate>();
        internal List<PersistentCall> persistentCalls = new List<PersistentCall>();

        public void RemoveAllListeners() { listeners.Clear(); }

        internal void InvokePersistent(params object[] args)
        {
            foreach (PersistentCall call in persistentCalls.ToArray()) call.Invoke(args);
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) { listeners.Add(call); }
        /// <summary>
        /// List.Remove drops only the first copy, while Unity removes every copy of the listener.
        /// </summary>
        public void RemoveListener(UnityAction call) { listeners.Remove(call); }
        public void Invoke()
        {
            InvokePersistent();
            foreach (Delegate d in listeners.ToArray()) ((UnityAction)d)();
        }
    }

    [Serializable]
    public abstract class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) { listeners.Add(call); }
        public void RemoveListener(UnityAction<T0> call) { listeners.Remove(call); }

        public void Invoke(T0 arg0)
        {
            InvokePersistent(arg0);
            foreach (Delegate d in listeners.ToArray()) ((UnityAction<T0>)d)(arg0);
        }
    }
}
