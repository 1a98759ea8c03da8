// Stand-in for the Unity engine (not Unity's code): plain physics with axis-aligned volumes, no forces.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public enum QueryTriggerInteraction { UseGlobal, Ignore, Collide }

    public enum RigidbodyInterpolation { None, Interpolate, Extrapolate }

    public enum RigidbodyConstraints { None = 0, FreezeAll = 126 }

    public struct RaycastHit
    {
        public Vector3 point { get; internal set; }
        public Vector3 normal { get; internal set; }
        public float distance { get; internal set; }
        public Collider collider { get; internal set; }
    }

    public struct LayerMask
    {
        private int mask;

        public static implicit operator int(LayerMask m) => m.mask;
        public static implicit operator LayerMask(int m) => new LayerMask { mask = m };

        private static string[] layers;

        // Reads the layer names from the project's ProjectSettings/TagManager.asset.
        public static int NameToLayer(string layerName)
        {
            layers ??= File.ReadAllLines(Path.Combine(AppContext.BaseDirectory, "ProjectSettings", "TagManager.asset"))
                .SkipWhile(l => l.Trim() != "layers:").Skip(1)
                .TakeWhile(l => l.TrimStart().StartsWith("-"))
                .Select(l => l.Trim().Substring(1).Trim()).ToArray();
            return Array.IndexOf(layers, layerName);
        }
    }

    // An axis-aligned box at the transform's position; SphereCollider overrides the shape.
    public abstract class Collider : Component
    {
        public bool enabled { get; set; } = true;
        public bool isTrigger { get; set; }

        /// <summary>
        /// Position only: the transform's rotation and scale are ignored, unlike Unity, where
        /// colliders turn and scale with their transform.
        /// </summary>
        internal Vector3 Center => transform.position + Offset;
        internal abstract Vector3 Offset { get; }
        internal abstract Vector3 Extents { get; }

        internal virtual Vector3 Closest(Vector3 p) => Vector3.Max(Center - Extents, Vector3.Min(Center + Extents, p));

        // Entry distance along a unit direction; a ray that starts inside does not hit.
        internal virtual bool Ray(Vector3 o, Vector3 d, out float dist, out Vector3 normal)
        {
            float[] ro = { o.x, o.y, o.z }, rd = { d.x, d.y, d.z };
            Vector3 lo = Center - Extents, hi = Center + Extents;
            float[] min = { lo.x, lo.y, lo.z }, max = { hi.x, hi.y, hi.z };
            float tmin = float.NegativeInfinity, tmax = float.PositiveInfinity;
            int axis = 0;
            dist = 0f;
            normal = Vector3.zero;
            for (int i = 0; i < 3; i++)
            {
                if (MathF.Abs(rd[i]) < 1e-8f)
                {
                    if (ro[i] < min[i] || ro[i] > max[i]) return false;
                    continue;
                }
                float t1 = (min[i] - ro[i]) / rd[i], t2 = (max[i] - ro[i]) / rd[i];
                if (t1 > t2) (t1, t2) = (t2, t1);
                if (t1 > tmin) { tmin = t1; axis = i; }
                tmax = MathF.Min(tmax, t2);
            }
            if (tmin > tmax || tmin < 0f) return false;
            float[] n = new float[3];
            n[axis] = rd[axis] > 0f ? -1f : 1f;
            normal = new Vector3(n[0], n[1], n[2]);
            dist = tmin;
            return true;
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;

        internal override Vector3 Offset => center;
        internal override Vector3 Extents => size * 0.5f;
    }

    public class SphereCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;

        internal override Vector3 Offset => center;
        internal override Vector3 Extents => Vector3.one * radius;

        internal override Vector3 Closest(Vector3 p)
        {
            var v = p - Center;
            return v.magnitude <= radius ? p : Center + v.normalized * radius;
        }

        internal override bool Ray(Vector3 o, Vector3 d, out float dist, out Vector3 normal)
        {
            var oc = o - Center;
            float b = Vector3.Dot(oc, d), c = oc.sqrMagnitude - radius * radius, disc = b * b - c;
            dist = -b - MathF.Sqrt(MathF.Max(0f, disc));
            normal = (o + d * dist - Center).normalized;
            return c > 0f && disc >= 0f && dist >= 0f;
        }
    }

    public class CharacterController : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;
        public float height { get; set; } = 2f;

        internal override Vector3 Offset => center;
        /// <summary>
        /// A box, unlike Unity's capsule-shaped controller, so its rounded ends are not modelled.
        /// </summary>
        internal override Vector3 Extents => new Vector3(radius, MathF.Max(height * 0.5f, radius), radius);
    }

    public class Rigidbody : Component
    {
        public bool isKinematic { get; set; }
        public RigidbodyConstraints constraints { get; set; }
        public RigidbodyInterpolation interpolation { get; set; }
        public Vector3 linearVelocity { get; set; }
        public Vector3 angularVelocity { get; set; }
        public Vector3 position { get => transform.position; set => transform.position = value; }
        public Quaternion rotation { get => transform.rotation; set => transform.rotation = value; }

        /// <summary>
        /// Sets the transform at once, unlike Unity, which applies a kinematic body's move during
        /// the next physics step.
        /// </summary>
        public void MovePosition(Vector3 position) => transform.position = position;

        // No simulation runs here, so there is nothing to put to sleep or wake.
        public void Sleep() { }
        public void WakeUp() { }
    }

    public static class Physics
    {
        internal static readonly HashSet<(Collider, Collider)> contacts = new HashSet<(Collider, Collider)>();

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask, QueryTriggerInteraction queryTriggerInteraction)
        {
            hitInfo = default;
            var d = direction.normalized;
            float best = maxDistance;
            bool found = false;
            foreach (var c in Colliders(layerMask, queryTriggerInteraction))
            {
                if (!c.Ray(origin, d, out float dist, out Vector3 normal) || dist > best) continue;
                best = dist;
                found = true;
                hitInfo = new RaycastHit { point = origin + d * dist, normal = normal, distance = dist, collider = c };
            }
            return found;
        }

        public static bool CheckSphere(Vector3 position, float radius, int layerMask, QueryTriggerInteraction queryTriggerInteraction) =>
            Colliders(layerMask, queryTriggerInteraction).Any(c => Vector3.Distance(c.Closest(position), position) <= radius);

        // Transforms are read directly, so there is nothing to push.
        public static void SyncTransforms() { }

        private static List<Collider> Colliders(int layerMask = ~0, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal) =>
            Engine.objects.Where(g => g.activeInHierarchy && (layerMask & (1 << g.layer)) != 0)
                .SelectMany(g => g.components.OfType<Collider>())
                .Where(c => c.enabled && !c.destroyed && !(c.isTrigger && q == QueryTriggerInteraction.Ignore)).ToList();

        private static bool Overlap(Collider a, Collider b)
        {
            if (a is SphereCollider s) return Vector3.Distance(b.Closest(s.Center), s.Center) <= s.radius;
            if (b is SphereCollider) return Overlap(b, a);
            Vector3 d = a.Center - b.Center, e = a.Extents + b.Extents;
            return MathF.Abs(d.x) <= e.x && MathF.Abs(d.y) <= e.y && MathF.Abs(d.z) <= e.z;
        }

        // After each fixed step: trigger Enter, Stay and Exit to the scripts on both objects.
        internal static void Step()
        {
            var all = Colliders();
            var now = new HashSet<(Collider, Collider)>();
            for (int i = 0; i < all.Count; i++)
                for (int j = i + 1; j < all.Count; j++)
                {
                    Collider a = all[i], b = all[j];
                    // No Rigidbody is needed on either object, unlike Unity, which sends trigger
                    // messages only when one of them has one.
                    if ((a.isTrigger || b.isTrigger) && a.gameObject != b.gameObject && Overlap(a, b))
                        now.Add(a.id < b.id ? (a, b) : (b, a));
                }
            foreach (var p in now) Message(p, contacts.Contains(p) ? "OnTriggerStay" : "OnTriggerEnter");
            foreach (var p in contacts.Where(p => !now.Contains(p) && p.Item1 != null && p.Item2 != null).ToList())
                Message(p, "OnTriggerExit");
            contacts.Clear();
            contacts.UnionWith(now);
        }

        private static void Message((Collider a, Collider b) p, string message)
        {
            foreach (var m in p.a.gameObject.components.OfType<MonoBehaviour>().ToList()) Engine.Send(m, message, p.b);
            foreach (var m in p.b.gameObject.components.OfType<MonoBehaviour>().ToList()) Engine.Send(m, message, p.a);
        }
    }
}
