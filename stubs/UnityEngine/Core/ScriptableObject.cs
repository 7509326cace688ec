// Stand-in for UnityEngine.ScriptableObject (seed declaration; the object model fills it in).
namespace UnityEngine
{
    public partial class ScriptableObject : Object
    {
    }
}
