// Stand-in for Unity's API, not Unity: rigid bodies, colliders, layers and queries, with no
// gravity and no contact response. Overlaps only send OnTriggerEnter and OnCollisionEnter.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public enum ForceMode { Force, Acceleration, Impulse, VelocityChange }

    public class Rigidbody : Component
    {
        public float mass = 1f;
        public float drag;
        public Vector3 velocity;

        [NonSerialized] Vector3 velocityChange;
        [NonSerialized] Vector3? movePosition;
        [NonSerialized] Quaternion? moveRotation;

        public Vector3 position { get => transform.position; set => transform.position = value; }

        public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force)
        {
            float step = Time.fixedDeltaTime;
            velocityChange += mode switch
            {
                ForceMode.Force => force * step / mass,
                ForceMode.Acceleration => force * step,
                ForceMode.Impulse => force / mass,
                _ => force,
            };
        }

        /// <summary>
        /// Pushes away from the centre, fading to nothing at the radius.
        /// </summary>
        public void AddExplosionForce(float explosionForce, Vector3 explosionPosition, float explosionRadius)
        {
            Vector3 away = position - explosionPosition;
            float distance = away.magnitude;
            if (distance > explosionRadius)
                return;
            Vector3 direction = distance > 1e-5f ? away / distance : Vector3.up;
            AddForce(direction * explosionForce * (1f - distance / explosionRadius));
        }

        /// <summary>
        /// Moves the body at the next step; its velocity becomes that displacement per second.
        /// </summary>
        public void MovePosition(Vector3 position) { movePosition = position; }

        public void MoveRotation(Quaternion rotation) { moveRotation = rotation; }

        internal void Step(float step)
        {
            velocity += velocityChange;
            velocityChange = Vector3.zero;
            velocity *= Mathf.Clamp01(1f - drag * step);
            if (movePosition.HasValue)
            {
                velocity = (movePosition.Value - position) / step;
                position = movePosition.Value;
                movePosition = null;
            }
            else
            {
                position += velocity * step;
            }
            if (moveRotation.HasValue)
                transform.rotation = moveRotation.Value;
            moveRotation = null;
        }
    }

    public abstract class Collider : Component
    {
        public bool isTrigger;

        public Rigidbody attachedRigidbody => GetComponentInParent<Rigidbody>();

        /// <summary>
        /// The world-space box around the scaled, rotated shape.
        /// </summary>
        public abstract Bounds bounds { get; }

        internal abstract bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hit);
    }

    public class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = Vector3.one;

        public override Bounds bounds
        {
            get
            {
                Vector3 min = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue), max = -min;
                for (int i = 0; i < 8; i++)
                {
                    var corner = new Vector3((i & 1) == 0 ? -0.5f : 0.5f, (i & 2) == 0 ? -0.5f : 0.5f, (i & 4) == 0 ? -0.5f : 0.5f);
                    Vector3 p = transform.TransformPoint(center + Vector3.Scale(corner, size));
                    min = new Vector3(Math.Min(min.x, p.x), Math.Min(min.y, p.y), Math.Min(min.z, p.z));
                    max = new Vector3(Math.Max(max.x, p.x), Math.Max(max.y, p.y), Math.Max(max.z, p.z));
                }
                return new Bounds((min + max) / 2f, max - min);
            }
        }

        /// <summary>
        /// Slab test in the box's own space; a ray starting inside hits nothing.
        /// </summary>
        internal override bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hit)
        {
            hit = default;
            Vector3 o = transform.InverseTransformPoint(origin) - center;
            Vector3 d = transform.InverseTransformPoint(origin + direction) - center - o;
            float enter = float.MinValue, exit = float.MaxValue;
            Vector3 normal = Vector3.zero;
            for (int axis = 0; axis < 3; axis++)
            {
                float oa = axis == 0 ? o.x : axis == 1 ? o.y : o.z;
                float da = axis == 0 ? d.x : axis == 1 ? d.y : d.z;
                float half = (axis == 0 ? size.x : axis == 1 ? size.y : size.z) / 2f;
                if (Math.Abs(da) < 1e-9f)
                {
                    if (oa < -half || oa > half)
                        return false;
                    continue;
                }
                float t1 = (-half - oa) / da, t2 = (half - oa) / da;
                if (Math.Min(t1, t2) > enter)
                {
                    enter = Math.Min(t1, t2);
                    float sign = da > 0 ? -1f : 1f;
                    normal = new Vector3(axis == 0 ? sign : 0, axis == 1 ? sign : 0, axis == 2 ? sign : 0);
                }
                exit = Math.Min(exit, Math.Max(t1, t2));
            }
            if (enter < 0 || enter > exit)
                return false;
            hit = new RaycastHit { point = origin + direction * enter, normal = (transform.rotation * normal).normalized, distance = enter, collider = this };
            return true;
        }
    }

    public class SphereCollider : Collider
    {
        public Vector3 center;
        public float radius = 0.5f;

        float worldRadius
        {
            get
            {
                Vector3 s = transform.lossyScale;
                return radius * Math.Max(Math.Abs(s.x), Math.Max(Math.Abs(s.y), Math.Abs(s.z)));
            }
        }

        public override Bounds bounds => new Bounds(transform.TransformPoint(center), Vector3.one * worldRadius * 2f);

        internal override bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hit)
        {
            hit = default;
            Vector3 toCentre = transform.TransformPoint(center) - origin;
            float along = Vector3.Dot(toCentre, direction);
            float r = worldRadius, offSq = toCentre.sqrMagnitude - along * along;
            if (toCentre.sqrMagnitude <= r * r || along < 0 || offSq > r * r)
                return false;
            float distance = along - MathF.Sqrt(r * r - offSq);
            Vector3 point = origin + direction * distance;
            hit = new RaycastHit { point = point, normal = (point - (origin + toCentre)).normalized, distance = distance, collider = this };
            return true;
        }
    }

    public struct RaycastHit
    {
        public Vector3 point;
        public Vector3 normal;
        public float distance;
        public Collider collider;
    }

    /// <summary>
    /// Carries only the other collider and the relative velocity; Unity's Collision also reports
    /// contact points and the impulse.
    /// </summary>
    public class Collision
    {
        public Collider collider { get; internal set; }
        public Vector3 relativeVelocity { get; internal set; }

        /// <summary>
        /// The other body's object, or the other collider's when it has no Rigidbody.
        /// </summary>
        public GameObject gameObject => collider.attachedRigidbody ? collider.attachedRigidbody.gameObject : collider.gameObject;
    }

    /// <summary>
    /// Holds only an anchor and joins nothing: unlike Unity's hinge, it constrains no bodies.
    /// </summary>
    public class HingeJoint : Component
    {
        public Vector3 connectedAnchor;
    }

    [Serializable]
    public struct LayerMask
    {
        static string[] names;

        public int value;

        public static implicit operator int(LayerMask mask) => mask.value;
        public static implicit operator LayerMask(int value) => new LayerMask { value = value };

        /// <summary>
        /// Layer names come from the project's ProjectSettings/TagManager.asset.
        /// </summary>
        static string[] Names => names ??= File.ReadLines(Path.Combine(AppContext.BaseDirectory, "ProjectSettings", "TagManager.asset"))
            .SkipWhile(line => line.Trim() != "layers:").Skip(1).TakeWhile(line => line.StartsWith("  - "))
            .Select(line => line.Substring(4).Trim()).ToArray();

        public static int NameToLayer(string layerName) => Array.IndexOf(Names, layerName);

        public static int GetMask(params string[] layerNames) =>
            layerNames.Select(NameToLayer).Where(i => i >= 0).Aggregate(0, (mask, i) => mask | 1 << i);
    }

    public static class Physics
    {
        internal static HashSet<(Collider, Collider)> touching = new HashSet<(Collider, Collider)>();

        static IEnumerable<Collider> Active(int layerMask) =>
            Engine.components.OfType<Collider>().Where(c => c.gameObject.activeInHierarchy && (layerMask & 1 << c.gameObject.layer) != 0);

        /// <summary>
        /// The nearest hit among active colliders on the mask's layers.
        /// </summary>
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            hitInfo = default;
            direction = direction.normalized;
            if (direction == Vector3.zero || maxDistance <= 0)
                return false;
            bool found = false;
            foreach (Collider c in Active(layerMask))
                if (c.Raycast(origin, direction, out RaycastHit hit) && hit.distance <= maxDistance && (!found || hit.distance < hitInfo.distance))
                {
                    hitInfo = hit;
                    found = true;
                }
            return found;
        }

        /// <summary>
        /// Tests the sphere against each collider's world axis-aligned bounds, not its shape, so a
        /// sphere or a rotated box can count when the query only reaches an empty corner of that
        /// box; Unity tests the shapes themselves.
        /// </summary>
        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask) =>
            Active(layerMask).Where(c =>
            {
                Bounds b = c.bounds;
                var closest = new Vector3(Mathf.Clamp(position.x, b.min.x, b.max.x), Mathf.Clamp(position.y, b.min.y, b.max.y), Mathf.Clamp(position.z, b.min.z, b.max.z));
                return (closest - position).sqrMagnitude <= radius * radius;
            }).ToArray();

        /// <summary>
        /// Uses every layer and an unrotated box, as Unity's two-argument overload does, but
        /// compares axis-aligned bounds rather than the colliders' shapes.
        /// </summary>
        public static Collider[] OverlapBox(Vector3 center, Vector3 halfExtents) =>
            Active(~0).Where(c => c.bounds.Intersects(new Bounds(center, halfExtents * 2f))).ToArray();

        /// <summary>
        /// Moves the bodies, then sends the enter messages for pairs that started to overlap: a
        /// pair needs a Rigidbody on one side at least, and not one Rigidbody on both.
        /// </summary>
        internal static void Step(float step)
        {
            foreach (Rigidbody body in Engine.components.OfType<Rigidbody>().Where(b => b.gameObject.activeInHierarchy).ToArray())
                body.Step(step);
            var colliders = Active(~0).Select(c => (collider: c, body: c.attachedRigidbody, bounds: c.bounds)).ToArray();
            var now = new HashSet<(Collider, Collider)>();
            var entered = new List<(Collider, Collider)>();
            for (int i = 0; i < colliders.Length; i++)
                for (int j = i + 1; j < colliders.Length; j++)
                {
                    var (a, b) = (colliders[i], colliders[j]);
                    if (a.body == b.body || !a.bounds.Intersects(b.bounds))
                        continue;
                    var pair = (a.collider, b.collider);
                    now.Add(pair);
                    if (!touching.Contains(pair))
                        entered.Add(pair);
                }
            touching = now;
            foreach (var (a, b) in entered)
            {
                if (!a.gameObject.activeInHierarchy || !b.gameObject.activeInHierarchy)
                    continue;
                if (a.isTrigger || b.isTrigger)
                {
                    Tell(a, "OnTriggerEnter", b);
                    Tell(b, "OnTriggerEnter", a);
                    continue;
                }
                Vector3 relative = (a.attachedRigidbody ? a.attachedRigidbody.velocity : Vector3.zero) - (b.attachedRigidbody ? b.attachedRigidbody.velocity : Vector3.zero);
                Tell(a, "OnCollisionEnter", new Collision { collider = b, relativeVelocity = relative });
                Tell(b, "OnCollisionEnter", new Collision { collider = a, relativeVelocity = -relative });
            }
        }

        /// <summary>
        /// Goes to the scripts on the collider's object and on its Rigidbody's object.
        /// </summary>
        static void Tell(Collider self, string message, object argument)
        {
            Engine.SendToObject(self.gameObject, message, argument);
            Rigidbody body = self.attachedRigidbody;
            if (body && body.gameObject != self.gameObject)
                Engine.SendToObject(body.gameObject, message, argument);
        }
    }
}
