// A stand-in for the Unity engine: 2D bodies, colliders, triggers and queries. Bodies move by their
// velocity or MovePosition; nothing collides or pushes back.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Rigidbody2D : Component
    {
        private Vector2 velocity;
        private Vector2 moveTarget;
        private bool moving;

        public Vector2 position
        {
            get => transform.position;
            set => transform.position = new Vector3(value.x, value.y, transform.position.z);
        }

        public Vector2 linearVelocity
        {
            get => velocity;
            set => velocity = value;
        }

        /// <summary>
        /// The body arrives at the position in the next physics step.
        /// </summary>
        public void MovePosition(Vector2 target)
        {
            moveTarget = target;
            moving = true;
        }

        internal void Simulate(float step)
        {
            if (moving)
            {
                moving = false;
                position = moveTarget;
                return;
            }

            // Gravity and drag never change the velocity here, so a body keeps moving at the same
            // rate; in Unity a dynamic body falls under gravity by default.
            if (velocity != Vector2.zero)
                position += velocity * step;
        }
    }

    public abstract class Collider2D : Behaviour
    {
        public bool isTrigger;
        public Vector2 offset;

        public Rigidbody2D attachedRigidbody => GetComponentInParent<Rigidbody2D>(true);

        internal Vector2 Center => transform.TransformPoint(offset);

        internal float Scale
        {
            get
            {
                Vector3 scale = transform.lossyScale;
                return Mathf.Max(Mathf.Abs(scale.x), Mathf.Abs(scale.y));
            }
        }

        internal bool Live => enabledValue && !destroyed && gameObject.activeInHierarchy;

        /// <summary>
        /// The gap between the two shapes; negative when they overlap.
        /// </summary>
        public ColliderDistance2D Distance(Collider2D other)
        {
            // Only the distance is filled; Unity's ColliderDistance2D also carries the two nearest
            // points, the normal and the isValid and isOverlapped flags.
            return new ColliderDistance2D { distance = Physics2D.Gap(this, other) };
        }
    }

    public sealed class CircleCollider2D : Collider2D
    {
        public float radius = 0.5f;

        internal float WorldRadius => radius * Scale;
    }

    /// <summary>
    /// A box that stays aligned with the axes.
    /// </summary>
    public sealed class BoxCollider2D : Collider2D
    {
        public Vector2 size = new Vector2(1f, 1f);

        internal Vector2 HalfSize
        {
            get
            {
                Vector3 scale = transform.lossyScale;
                return new Vector2(size.x * Mathf.Abs(scale.x) * 0.5f, size.y * Mathf.Abs(scale.y) * 0.5f);
            }
        }
    }

    public struct ColliderDistance2D
    {
        public float distance { get; set; }
    }

    /// <summary>
    /// Unlike Unity's RaycastHit2D this has no normal, fraction or centroid and no implicit bool
    /// conversion, so callers test collider against null.
    /// </summary>
    public struct RaycastHit2D
    {
        public Collider2D collider { get; set; }
        public Vector2 point { get; set; }
        public float distance { get; set; }
    }

    public static class Physics2D
    {
        public const int AllLayers = -1;

        internal static readonly List<Collider2D> colliders = new List<Collider2D>();
        internal static readonly List<Rigidbody2D> bodies = new List<Rigidbody2D>();

        private static readonly Dictionary<(Collider2D, Collider2D), bool> contacts =
            new Dictionary<(Collider2D, Collider2D), bool>();

        /// <summary>
        /// The default mask takes every layer, Ignore Raycast included; Unity's queries default to
        /// DefaultRaycastLayers, which leaves that layer out.
        /// </summary>
        public static Collider2D OverlapCircle(Vector2 point, float radius, int layerMask = AllLayers)
        {
            Collider2D[] hits = OverlapCircleAll(point, radius, layerMask);
            return hits.Length > 0 ? hits[0] : null;
        }

        public static Collider2D[] OverlapCircleAll(Vector2 point, float radius, int layerMask = AllLayers)
        {
            List<Collider2D> result = new List<Collider2D>();

            foreach (Collider2D collider in colliders)
            {
                if (collider.Live && InMask(collider, layerMask) && GapToCircle(collider, point, radius) < 0f)
                    result.Add(collider);
            }

            return result.ToArray();
        }

        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance = float.PositiveInfinity,
            int layerMask = AllLayers)
        {
            return CircleCast(origin, 0f, direction, distance, layerMask);
        }

        /// <summary>
        /// Sweeps a circle along the direction and reports the first collider it touches; one that
        /// already overlaps the start is hit at distance 0.
        /// </summary>
        public static RaycastHit2D CircleCast(Vector2 origin, float radius, Vector2 direction,
            float distance = float.PositiveInfinity, int layerMask = AllLayers)
        {
            Vector2 dir = direction.normalized;
            RaycastHit2D best = default;
            float bestDistance = distance;

            foreach (Collider2D collider in colliders)
            {
                if (!collider.Live || !InMask(collider, layerMask))
                    continue;

                float hit = SweepDistance(collider, origin, radius, dir);

                if (hit < 0f || hit > bestDistance || (best.collider != null && hit == bestDistance))
                    continue;

                bestDistance = hit;
                // The point lies on the cast line just ahead of the circle's centre, not on the
                // collider's surface where they touch as in Unity; the two agree only for a
                // head-on hit.
                best = new RaycastHit2D
                {
                    collider = collider,
                    distance = hit,
                    point = origin + dir * (hit + radius)
                };
            }

            return best;
        }

        private static bool InMask(Collider2D collider, int layerMask)
        {
            return (layerMask & (1 << collider.gameObject.layer)) != 0;
        }

        // ---- shapes ----

        private static float GapToCircle(Collider2D collider, Vector2 center, float radius)
        {
            if (collider is CircleCollider2D circle)
                return Vector2.Distance(circle.Center, center) - circle.WorldRadius - radius;

            BoxCollider2D box = (BoxCollider2D)collider;
            Vector2 half = box.HalfSize;
            Vector2 d = center - box.Center;
            float outsideX = Mathf.Abs(d.x) - half.x;
            float outsideY = Mathf.Abs(d.y) - half.y;

            if (outsideX > 0f && outsideY > 0f)
                return new Vector2(outsideX, outsideY).magnitude - radius;

            return Mathf.Max(outsideX, outsideY) - radius;
        }

        internal static float Gap(Collider2D a, Collider2D b)
        {
            if (a is CircleCollider2D circle)
                return GapToCircle(b, circle.Center, circle.WorldRadius);

            if (b is CircleCollider2D other)
                return GapToCircle(a, other.Center, other.WorldRadius);

            BoxCollider2D first = (BoxCollider2D)a;
            BoxCollider2D second = (BoxCollider2D)b;
            Vector2 d = second.Center - first.Center;
            float gapX = Mathf.Abs(d.x) - first.HalfSize.x - second.HalfSize.x;
            float gapY = Mathf.Abs(d.y) - first.HalfSize.y - second.HalfSize.y;

            if (gapX > 0f && gapY > 0f)
                return new Vector2(gapX, gapY).magnitude;

            return Mathf.Max(gapX, gapY);
        }

        /// <summary>
        /// How far a circle moves along dir before it touches the collider, or -1 if it never does.
        /// </summary>
        private static float SweepDistance(Collider2D collider, Vector2 origin, float radius, Vector2 dir)
        {
            if (GapToCircle(collider, origin, radius) <= 0f)
                return 0f;

            if (collider is CircleCollider2D circle)
            {
                float reach = circle.WorldRadius + radius;
                Vector2 toOrigin = origin - circle.Center;
                float b = Vector2.Dot(toOrigin, dir);
                float c = toOrigin.sqrMagnitude - reach * reach;
                float discriminant = b * b - c;

                if (discriminant < 0f)
                    return -1f;

                float t = -b - Mathf.Sqrt(discriminant);
                return t >= 0f ? t : -1f;
            }

            // The box grown by the radius, crossed by a ray.
            BoxCollider2D box = (BoxCollider2D)collider;
            Vector2 min = box.Center - box.HalfSize - new Vector2(radius, radius);
            Vector2 max = box.Center + box.HalfSize + new Vector2(radius, radius);
            float enter = float.NegativeInfinity;
            float exit = float.PositiveInfinity;

            if (!Slab(origin.x, dir.x, min.x, max.x, ref enter, ref exit) ||
                !Slab(origin.y, dir.y, min.y, max.y, ref enter, ref exit))
                return -1f;

            return enter >= 0f && enter <= exit ? enter : -1f;
        }

        private static bool Slab(float start, float dir, float min, float max, ref float enter, ref float exit)
        {
            if (Math.Abs(dir) < 1e-8f)
                return start >= min && start <= max;

            float t1 = (min - start) / dir;
            float t2 = (max - start) / dir;
            enter = Math.Max(enter, Math.Min(t1, t2));
            exit = Math.Min(exit, Math.Max(t1, t2));
            return true;
        }

        // ---- the physics step ----

        /// <summary>
        /// Moves the bodies, then sends OnTriggerEnter2D and OnTriggerExit2D for pairs of an enabled
        /// trigger and another collider where either has a body.
        /// </summary>
        internal static void Simulate(float step)
        {
            foreach (Rigidbody2D body in bodies.ToArray())
            {
                if (!body.destroyed && body.gameObject.activeInHierarchy)
                    body.Simulate(step);
            }

            HashSet<(Collider2D, Collider2D)> touching = new HashSet<(Collider2D, Collider2D)>();
            Collider2D[] live = colliders.FindAll(collider => collider.Live).ToArray();
            Rigidbody2D[] owners = Array.ConvertAll(live, collider => collider.attachedRigidbody);

            for (int i = 0; i < live.Length; i++)
            {
                Collider2D a = live[i];

                if (owners[i] == null)
                    continue;

                for (int j = 0; j < live.Length; j++)
                {
                    Collider2D b = live[j];

                    // Only pairs with a trigger are tracked, and no OnTriggerStay2D is sent while
                    // a pair stays touching; pairs of two solid colliders give no
                    // OnCollisionEnter2D or OnCollisionExit2D, all of which Unity sends.
                    if (i == j || (!a.isTrigger && !b.isTrigger) || owners[j] == owners[i])
                        continue;

                    if (Gap(a, b) < 0f)
                        touching.Add(a.id < b.id ? (a, b) : (b, a));
                }
            }

            foreach ((Collider2D, Collider2D) pair in touching)
            {
                if (!contacts.ContainsKey(pair))
                {
                    contacts[pair] = true;
                    Notify(pair.Item1, pair.Item2, "OnTriggerEnter2D");
                }
            }

            foreach ((Collider2D, Collider2D) pair in new List<(Collider2D, Collider2D)>(contacts.Keys))
            {
                if (!touching.Contains(pair) && contacts.Remove(pair))
                    Notify(pair.Item1, pair.Item2, "OnTriggerExit2D");
            }
        }

        /// <summary>
        /// A collider that is disabled, deactivated or destroyed leaves its pairs at once.
        /// </summary>
        internal static void ColliderGone(Collider2D collider)
        {
            foreach ((Collider2D, Collider2D) pair in new List<(Collider2D, Collider2D)>(contacts.Keys))
            {
                if ((pair.Item1 == (object)collider || pair.Item2 == (object)collider) && contacts.Remove(pair))
                    Notify(pair.Item1, pair.Item2, "OnTriggerExit2D");
            }
        }

        internal static void ForgetContacts()
        {
            contacts.Clear();
        }

        private static void Notify(Collider2D a, Collider2D b, string message)
        {
            foreach (GameObject target in Targets(a))
                Engine.SendTrigger(target, message, b);

            foreach (GameObject target in Targets(b))
                Engine.SendTrigger(target, message, a);
        }

        private static IEnumerable<GameObject> Targets(Collider2D collider)
        {
            yield return collider.gameObject;

            Rigidbody2D body = collider.attachedRigidbody;

            if (body != null && body.gameObject != collider.gameObject)
                yield return body.gameObject;
        }
    }
}
