// Stand-in for UnityEngine physics: colliders, rigidbodies, collisions and queries. There is no physics
// world, so casts and overlap tests find nothing; bodies hold the motion state the code sets and reads back.
namespace UnityEngine
{
    public enum ForceMode { Force = 0, Impulse = 1, VelocityChange = 2, Acceleration = 5 }

    public class PhysicMaterial : Object
    {
    }

    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
        public PhysicMaterial sharedMaterial { get; set; }
    }

    public class SphereCollider : Collider
    {
        public float radius { get; set; } = 0.5f;
    }

    public class CharacterController : Collider
    {
        public float radius { get; set; } = 0.5f;
    }

    public class Rigidbody : Component
    {
        /// <summary>
        /// Mass is fixed at 1 and cannot be set, unlike Unity's Rigidbody.mass. Impulses and forces
        /// are divided by it.
        /// </summary>
        private const float mass = 1f;
        public Vector3 velocity { get; set; }
        public Vector3 angularVelocity { get; set; }
        public bool isKinematic { get; set; }
        public bool useGravity { get; set; } = true;
        public float sleepThreshold { get; set; } = 0.005f;

        public Vector3 position { get => transform.position; set => transform.position = value; }
        public Quaternion rotation { get => transform.rotation; set => transform.rotation = value; }

        public void MovePosition(Vector3 position) { transform.position = position; }
        public void MoveRotation(Quaternion rot) { transform.rotation = rot; }

        public void AddForce(Vector3 force, ForceMode mode) { velocity += Change(force, mode); }
        /// <summary>
        /// Torque changes angular velocity the way a force changes velocity, divided by mass. Unity
        /// divides by the inertia tensor instead.
        /// </summary>
        public void AddRelativeTorque(Vector3 torque, ForceMode mode) { angularVelocity += Change(transform.rotation * torque, mode); }

        private Vector3 Change(Vector3 amount, ForceMode mode)
        {
            switch (mode)
            {
                case ForceMode.Impulse: return amount / mass;
                case ForceMode.VelocityChange: return amount;
                case ForceMode.Force: return amount * Time.fixedDeltaTime / mass;
                default: return amount * Time.fixedDeltaTime;
            }
        }

        // at rest when its mass-normalized kinetic energy is under the threshold
        public bool IsSleeping() => 0.5f * (velocity.sqrMagnitude + angularVelocity.sqrMagnitude) < sleepThreshold;
    }

    public sealed class Cloth : Component
    {
        public bool enabled { get; set; } = true;

        public void ClearTransformMotion() { }
    }

    public struct ContactPoint
    {
        public Vector3 point { get; internal set; }
        public Vector3 normal { get; internal set; }
    }

    public class Collision
    {
        public GameObject gameObject { get; internal set; }
        public Vector3 relativeVelocity { get; internal set; }
        public ContactPoint[] contacts { get; internal set; } = new ContactPoint[0];
    }

    public struct RaycastHit
    {
        public Vector3 point { get; set; }
        public Vector3 normal { get; set; }
        public float distance { get; set; }
        public Collider collider { get; internal set; }
    }

    public static class Physics
    {
        private const int DefaultRaycastLayers = -5;

        public static bool autoSyncTransforms { get; set; }

        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers) => false;

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
        {
            hitInfo = default;
            return false;
        }

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
        {
            hitInfo = default;
            return false;
        }

        public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
        {
            hitInfo = default;
            return false;
        }

        public static bool ComputePenetration(Collider colliderA, Vector3 positionA, Quaternion rotationA, Collider colliderB, Vector3 positionB, Quaternion rotationB, out Vector3 direction, out float distance)
        {
            direction = Vector3.zero;
            distance = 0f;
            return false;
        }
    }
}
