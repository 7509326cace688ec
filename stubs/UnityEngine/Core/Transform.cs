// Stand-in for UnityEngine.Transform (seed declaration; the object model fills it in).
namespace UnityEngine
{
    public partial class Transform : Component
    {
    }
}
