// Stand-in for UnityEngine.Component (seed declaration; the object model fills it in).
namespace UnityEngine
{
    public partial class Component : Object
    {
    }
}
