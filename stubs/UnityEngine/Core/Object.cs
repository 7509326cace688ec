// Stand-in for UnityEngine.Object (seed declaration; the object model fills it in).
namespace UnityEngine
{
    public partial class Object
    {
    }
}
