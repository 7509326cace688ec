// Stand-in for UnityEngine.Behaviour (seed declaration; the object model fills it in).
namespace UnityEngine
{
    public partial class Behaviour : Component
    {
    }
}
