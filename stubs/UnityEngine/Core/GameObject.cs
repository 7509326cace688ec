// Stand-in for UnityEngine.GameObject (seed declaration; the object model fills it in).
namespace UnityEngine
{
    public partial class GameObject : Object
    {
    }
}
