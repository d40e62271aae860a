// Stand-in for Unity's physics: Rigidbody, Collider and Physics.OverlapSphere. Not PhysX: the player loop moves
// each Rigidbody by its velocity after every FixedUpdate pass; there is no gravity and there are no collisions.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Rigidbody : Component
    {
        public Vector3 velocity { get; set; }
        public Vector3 angularVelocity { get; set; }
        public bool useGravity { get; set; } = true;

        public Vector3 position
        {
            get => transform.position;
            set => transform.position = value;
        }
    }

    // A sphere of the given radius around its object's position.
    public class Collider : Component
    {
        public float radius = 0.5f;
    }

    public static class Physics
    {
        // The colliders on active objects whose layer is in the mask and whose sphere meets the query sphere.
        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask)
        {
            List<Collider> found = new List<Collider>();
            foreach (Collider collider in EngineLoop.Live<Collider>())
            {
                if ((layerMask & (1 << collider.gameObject.layer)) != 0
                    && Vector3.Distance(position, collider.transform.position) <= radius + collider.radius)
                    found.Add(collider);
            }
            return found.ToArray();
        }
    }
}
