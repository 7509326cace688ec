// Stand-in for UnityEngine.Plane and Ray: a plane (normal . p + distance = 0) and a ray.
namespace UnityEngine
{
    public struct Plane
    {
        /// <summary>
        /// Read-only here; Unity's Plane also lets normal and distance be set.
        /// </summary>
        public Vector3 normal { get; }
        public float distance { get; }

        public Plane(Vector3 inNormal, Vector3 inPoint)
        {
            normal = inNormal.normalized;
            distance = -Vector3.Dot(normal, inPoint);
        }

        public float GetDistanceToPoint(Vector3 point) => Vector3.Dot(normal, point) + distance;
    }

    public struct Ray
    {
        public Ray(Vector3 origin, Vector3 direction)
        {
            this.origin = origin;
            this.direction = direction.normalized;
        }

        public Vector3 origin { get; }
        public Vector3 direction { get; }
    }
}
