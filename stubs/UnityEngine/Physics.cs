// Stand-in for the Unity engine (not Unity): colliders as world-axis boxes, ray and sphere casts,
// rigidbodies moved by velocity, gravity and drag, and trigger messages. No collision response.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum QueryTriggerInteraction
    {
        UseGlobal,
        Ignore,
        Collide,
    }

    public struct RaycastHit
    {
        public Vector3 point;
        public Vector3 normal;
        public float distance;
        public Collider collider;
    }

    public class Collider : Component
    {
        public bool isTrigger;

        // Half extents of the collider's box before scaling, around its center.
        internal virtual Vector3 LocalHalfExtents()
        {
            return Vector3.zero;
        }

        internal virtual Vector3 LocalCenter()
        {
            return Vector3.zero;
        }

        internal void GetWorldBox(out Vector3 min, out Vector3 max)
        {
            Vector3 scale = transform.lossyScale;
            // The box stays on the world axes, and rotation moves only its center, while Unity's
            // colliders turn with the object.
            Vector3 half = Vector3.Scale(LocalHalfExtents(), new Vector3(Mathf.Abs(scale.x), Mathf.Abs(scale.y), Mathf.Abs(scale.z)));
            Vector3 center = transform.TransformPoint(LocalCenter());
            min = center - half;
            max = center + half;
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center = Vector3.zero;
        public Vector3 size = Vector3.one;

        internal override Vector3 LocalCenter()
        {
            return center;
        }

        internal override Vector3 LocalHalfExtents()
        {
            return 0.5f * size;
        }
    }

    public class SphereCollider : Collider
    {
        public Vector3 center = Vector3.zero;
        public float radius = 0.5f;

        internal override Vector3 LocalCenter()
        {
            return center;
        }

        /// <summary>
        /// A sphere acts here as a cube with sides of twice the radius, so casts and triggers can
        /// meet its corners, which Unity's spheres do not have.
        /// </summary>
        internal override Vector3 LocalHalfExtents()
        {
            return new Vector3(radius, radius, radius);
        }
    }

    // Upright capsule (along y).
    public class CapsuleCollider : Collider
    {
        public Vector3 center = Vector3.zero;
        public float radius = 0.5f;
        public float height = 2.0f;

        internal override Vector3 LocalCenter()
        {
            return center;
        }

        internal override Vector3 LocalHalfExtents()
        {
            return new Vector3(radius, Mathf.Max(radius, 0.5f * height), radius);
        }
    }

    public class Rigidbody : Component
    {
        private Vector3 m_Velocity = Vector3.zero;
        private bool m_Sleeping;

        public bool isKinematic;
        public bool useGravity = true;
        public float drag;

        public Vector3 velocity
        {
            get { return m_Velocity; }
            set
            {
                m_Velocity = value;
                m_Sleeping = false;
            }
        }

        public void Sleep()
        {
            m_Velocity = Vector3.zero;
            m_Sleeping = true;
        }

        public void MovePosition(Vector3 position)
        {
            // The position is set at once, while Unity moves the body there during the next
            // physics step.
            transform.position = position;
        }

        public void MoveRotation(Quaternion rotation)
        {
            transform.rotation = rotation;
        }

        internal void Step(float deltaTime)
        {
            if (isKinematic || m_Sleeping)
            {
                return;
            }
            if (useGravity)
            {
                m_Velocity += Physics.gravity * deltaTime;
            }
            m_Velocity *= 1.0f / (1.0f + drag * deltaTime);
            transform.position = transform.position + m_Velocity * deltaTime;
        }
    }

    /// <summary>
    /// The connected body is only stored, and no joint links the two bodies, unlike Unity.
    /// </summary>
    public class CharacterJoint : Component
    {
        public Rigidbody connectedBody;
    }

    public static class Physics
    {
        public static Vector3 gravity = new Vector3(0.0f, -9.81f, 0.0f);

        private static List<KeyValuePair<Collider, Collider>> ms_Overlaps = new List<KeyValuePair<Collider, Collider>>();

        private static List<Collider> ActiveColliders()
        {
            List<Collider> colliders = new List<Collider>();
            foreach (GameObject go in Scene.ms_Objects)
            {
                if (go.activeInHierarchy)
                {
                    colliders.AddRange(go.GetComponents<Collider>());
                }
            }
            return colliders;
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask, QueryTriggerInteraction queryTriggerInteraction)
        {
            return Cast(origin, 0.0f, direction, out hitInfo, maxDistance, layerMask, queryTriggerInteraction);
        }

        public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask, QueryTriggerInteraction queryTriggerInteraction)
        {
            return Cast(origin, radius, direction, out hitInfo, maxDistance, layerMask, queryTriggerInteraction);
        }

        // The nearest box, grown by the radius, that the ray enters within maxDistance; boxes around the origin are not hit.
        private static bool Cast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask, QueryTriggerInteraction queryTriggerInteraction)
        {
            hitInfo = new RaycastHit();
            hitInfo.distance = float.MaxValue;
            Vector3 dir = direction.normalized;
            Vector3 grow = new Vector3(radius, radius, radius);
            foreach (Collider collider in ActiveColliders())
            {
                if ((collider.isTrigger && queryTriggerInteraction == QueryTriggerInteraction.Ignore) || 0 == (layerMask & (1 << collider.gameObject.layer)))
                {
                    continue;
                }
                Vector3 min;
                Vector3 max;
                collider.GetWorldBox(out min, out max);
                min -= grow;
                max += grow;

                float enter = 0.0f;
                float exit = maxDistance;
                int enterAxis = -1;
                for (int axis = 0; axis < 3; ++axis)
                {
                    float o = axis == 0 ? origin.x : axis == 1 ? origin.y : origin.z;
                    float d = axis == 0 ? dir.x : axis == 1 ? dir.y : dir.z;
                    float lo = axis == 0 ? min.x : axis == 1 ? min.y : min.z;
                    float hi = axis == 0 ? max.x : axis == 1 ? max.y : max.z;
                    if (Mathf.Abs(d) < 1e-8f)
                    {
                        if (o < lo || o > hi)
                        {
                            exit = -1.0f;
                        }
                        continue;
                    }
                    float t0 = (lo - o) / d;
                    float t1 = (hi - o) / d;
                    if (t0 > t1)
                    {
                        float swap = t0;
                        t0 = t1;
                        t1 = swap;
                    }
                    if (t0 > enter || enterAxis < 0 && t0 >= enter)
                    {
                        enter = t0;
                        enterAxis = axis;
                    }
                    exit = Mathf.Min(exit, t1);
                }
                if (enterAxis < 0 || enter > exit || enter >= hitInfo.distance)
                {
                    continue;
                }
                Vector3 normal = Vector3.zero;
                float sign = (enterAxis == 0 ? dir.x : enterAxis == 1 ? dir.y : dir.z) > 0.0f ? -1.0f : 1.0f;
                if (enterAxis == 0) normal.x = sign;
                else if (enterAxis == 1) normal.y = sign;
                else normal.z = sign;

                hitInfo.distance = enter;
                hitInfo.point = origin + dir * enter - normal * radius;
                hitInfo.normal = normal;
                hitInfo.collider = collider;
            }
            return null != (object)hitInfo.collider;
        }

        internal static void Step(float deltaTime)
        {
            List<Collider> colliders = ActiveColliders();
            foreach (Collider collider in colliders)
            {
                // Only a body with a collider on its own object is moved here, while Unity also
                // simulates a body that has no collider.
                Rigidbody body = collider.GetComponent<Rigidbody>();
                if (null != (object)body)
                {
                    body.Step(deltaTime);
                }
            }

            // Triggers: a trigger and a collider with a rigidbody, beginning or ending to overlap.
            List<KeyValuePair<Collider, Collider>> overlaps = new List<KeyValuePair<Collider, Collider>>();
            foreach (Collider trigger in colliders)
            {
                if (!trigger.isTrigger)
                {
                    continue;
                }
                foreach (Collider other in colliders)
                {
                    // Only the non-trigger side's object is checked for a rigidbody, while Unity
                    // sends trigger messages when either side has one, including one on a parent.
                    if (ReferenceEquals(other, trigger) || ReferenceEquals(other.gameObject, trigger.gameObject) || null == (object)other.GetComponent<Rigidbody>())
                    {
                        continue;
                    }
                    Vector3 minA;
                    Vector3 maxA;
                    Vector3 minB;
                    Vector3 maxB;
                    trigger.GetWorldBox(out minA, out maxA);
                    other.GetWorldBox(out minB, out maxB);
                    if (minA.x <= maxB.x && minB.x <= maxA.x && minA.y <= maxB.y && minB.y <= maxA.y && minA.z <= maxB.z && minB.z <= maxA.z)
                    {
                        overlaps.Add(new KeyValuePair<Collider, Collider>(trigger, other));
                    }
                }
            }

            List<KeyValuePair<Collider, Collider>> previous = ms_Overlaps;
            ms_Overlaps = overlaps;
            foreach (KeyValuePair<Collider, Collider> pair in previous)
            {
                if (!overlaps.Contains(pair) && pair.Key.gameObject.activeInHierarchy && pair.Value.gameObject.activeInHierarchy)
                {
                    SendTrigger(pair, "OnTriggerExit");
                }
            }
            // Only enter and exit are sent, while Unity also sends OnTriggerStay on each physics
            // step while a pair overlaps.
            foreach (KeyValuePair<Collider, Collider> pair in overlaps)
            {
                if (!previous.Contains(pair))
                {
                    SendTrigger(pair, "OnTriggerEnter");
                }
            }
        }

        private static void SendTrigger(KeyValuePair<Collider, Collider> pair, string message)
        {
            foreach (Behaviour behaviour in pair.Key.GetComponents<Behaviour>())
            {
                Scene.Send(behaviour, message, pair.Value);
            }
            foreach (Behaviour behaviour in pair.Value.GetComponents<Behaviour>())
            {
                Scene.Send(behaviour, message, pair.Key);
            }
        }
    }
}
