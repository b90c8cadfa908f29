// Stand-in for the Unity engine, which no registry serves: rigidbodies, sphere colliders and the
// queries that src/ makes of them. Only colliders of active objects in the scene count.
using System.Collections.Generic;
using System.Linq;
using Num = System.Numerics;

namespace UnityEngine
{
    public struct LayerMask
    {
        public int value;

        public static implicit operator int(LayerMask mask) => mask.value;
        public static implicit operator LayerMask(int value) => new() { value = value };
    }

    public struct Ray
    {
        public Vector3 origin;
        public Vector3 direction;

        public Ray(Vector3 origin, Vector3 direction)
        {
            this.origin = origin;
            this.direction = direction.normalized;
        }

        public Vector3 GetPoint(float distance) => origin + direction * distance;
    }

    public struct RaycastHit
    {
        public Vector3 point { get; internal set; }
        public float distance { get; internal set; }
        public Collider collider { get; internal set; }
        public Rigidbody rigidbody => collider.attachedRigidbody;
    }

    public class Rigidbody : Component
    {
        public Vector3 velocity { get; set; }
        // Radians a second about a world axis.
        public Vector3 angularVelocity { get; set; }

        /// <summary>
        /// Moves by velocity alone, with no gravity, drag or collision response, unlike a Unity
        /// rigidbody, which falls under gravity by default.
        /// </summary>
        internal void Move(float deltaTime)
        {
            transform.position += velocity * deltaTime;
            transform.rotation = Quaternion.AngleAxis(angularVelocity.magnitude * deltaTime, angularVelocity.normalized) * transform.rotation;
        }
    }

    public class Collider : Component
    {
        public Rigidbody attachedRigidbody => GetComponentInParent<Rigidbody>();
    }

    // Centred on its transform.
    public class SphereCollider : Collider
    {
        public float radius = 0.5f;
    }

    public static class Physics
    {
        private static IEnumerable<SphereCollider> Colliders(int layerMask) => Engine.Live<SphereCollider>().Where(c => (layerMask & 1 << c.gameObject.layer) != 0);

        // The nearest hit within maxDistance; a ray that starts inside a sphere does not hit it.
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            hitInfo = default;
            Num.Vector3 along = direction.normalized.N;
            foreach (SphereCollider sphere in Colliders(layerMask))
            {
                Num.Vector3 offset = (origin - sphere.transform.position).N;
                float b = Num.Vector3.Dot(offset, along);
                float outside = offset.LengthSquared() - sphere.radius * sphere.radius;
                float distance = -b - Mathf.Sqrt(b * b - outside);
                if (outside > 0 && distance >= 0 && distance <= maxDistance && (hitInfo.collider == null || distance < hitInfo.distance))
                {
                    hitInfo = new RaycastHit { point = origin + Vector3.From(along) * distance, distance = distance, collider = sphere };
                }
            }

            return hitInfo.collider != null;
        }

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask) => Raycast(ray.origin, ray.direction, out hitInfo, maxDistance, layerMask);

        public static bool CheckSphere(Vector3 position, float radius, int layerMask) => OverlapSphere(position, radius, layerMask).Length > 0;

        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask) => Colliders(layerMask).Where(c => (c.transform.position - position).magnitude <= radius + c.radius).ToArray();
    }
}
