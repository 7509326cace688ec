// Stand-in for UnityEngine.MonoBehaviour (seed declaration; the object model fills it in).
namespace UnityEngine
{
    public partial class MonoBehaviour : Behaviour
    {
    }
}
