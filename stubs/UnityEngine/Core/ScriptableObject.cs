// Stand-in for UnityEngine.ScriptableObject: a data object (loaded by Resources from data files).
using System;

namespace UnityEngine
{
    public partial class ScriptableObject : Object
    {
        internal static ScriptableObject CreateUnawakened(Type type) { return (ScriptableObject)ObjectModel.New(type); }
    }
}
