// Stand-in for UnityEngine 2D physics: Rigidbody2D moved by velocity, circle triggers by distance.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum RigidbodyType2D
    {
        Dynamic,
        Kinematic,
        Static
    }

    public sealed class Rigidbody2D : Component
    {
        private Vector2? _moveTarget;

        public Vector2 velocity { get; set; }
        public bool simulated { get; set; } = true;
        public RigidbodyType2D bodyType { get; set; }
        public float mass { get; set; } = 1f;
        public float drag { get; set; }

        public bool isKinematic
        {
            get { return bodyType == RigidbodyType2D.Kinematic; }
            set { bodyType = value ? RigidbodyType2D.Kinematic : RigidbodyType2D.Dynamic; }
        }

        public Vector2 position
        {
            get { return transform.position; }
            set { transform.position = new Vector3(value.x, value.y, transform.position.z); }
        }

        public void MovePosition(Vector2 position)
        {
            _moveTarget = position;
        }

        /// <summary>
        /// In this stub, dynamic bodies get no gravity, and a MovePosition target replaces that
        /// step's velocity and drag. Unity instead applies gravity by default, using gravityScale
        /// and the world gravity.
        /// </summary>
        internal void Step(float dt)
        {
            if (!simulated || bodyType == RigidbodyType2D.Static) return;
            if (_moveTarget.HasValue)
            {
                position = _moveTarget.Value;
                _moveTarget = null;
                return;
            }
            if (drag > 0f && bodyType == RigidbodyType2D.Dynamic) velocity *= 1f / (1f + drag * dt);
            var v = velocity;
            if (v.x != 0f || v.y != 0f) position = position + v * dt;
        }
    }

    public abstract class Collider2D : Behaviour
    {
        public Vector2 offset { get; set; }
        public bool isTrigger { get; set; }

        public Rigidbody2D attachedRigidbody => GetComponentInParent<Rigidbody2D>();
    }

    public sealed class CircleCollider2D : Collider2D
    {
        public float radius { get; set; } = 0.5f;

        internal Vector3 WorldCenter => transform.TransformPoint(new Vector3(offset.x, offset.y, 0f));

        internal float WorldRadius
        {
            get
            {
                var s = transform.lossyScale;
                return radius * Mathf.Max(Mathf.Abs(s.x), Mathf.Abs(s.y));
            }
        }
    }

    public sealed class BoxCollider2D : Collider2D
    {
        public Vector2 size { get; set; } = Vector2.one;

        // Half extents in world units, ignoring rotation.
        internal Vector2 WorldHalfSize
        {
            get
            {
                var s = transform.lossyScale;
                return new Vector2(Mathf.Abs(size.x * s.x) * 0.5f, Mathf.Abs(size.y * s.y) * 0.5f);
            }
        }
    }

    public static class Physics2D
    {
        private static readonly Dictionary<(int, int), (Collider2D, Collider2D)> _contacts = new Dictionary<(int, int), (Collider2D, Collider2D)>();

        /// <summary>
        /// Unity resolves solid contacts and sends OnCollisionEnter2D/Exit2D. This stub does
        /// neither and only raises trigger enter/exit messages. A contact counts only when a circle
        /// collider on a simulated body overlaps a circle or box where one of the two is a trigger.
        /// There is also no OnTriggerStay2D.
        /// </summary>
        internal static void Step(float dt)
        {
            foreach (var body in Lifecycle.Active<Rigidbody2D>().ToList()) body.Step(dt);
            var colliders = Lifecycle.Active<Collider2D>().Where(c => c.enabled && !c._destroyed).ToList();
            var movers = colliders.OfType<CircleCollider2D>().Where(c => c.attachedRigidbody != null && c.attachedRigidbody.simulated).ToList();
            var touching = new HashSet<(int, int)>();
            foreach (var a in movers)
            {
                var ca = a.WorldCenter;
                float ra = a.WorldRadius;
                foreach (var b in colliders)
                {
                    if (ReferenceEquals(a, b) || !(a.isTrigger || b.isTrigger)) continue;
                    int ia = a.GetInstanceID();
                    int ib = b.GetInstanceID();
                    var key = ia < ib ? (ia, ib) : (ib, ia);
                    if (touching.Contains(key)) continue;
                    if (!Overlaps(ca, ra, b)) continue;
                    touching.Add(key);
                    if (_contacts.ContainsKey(key)) continue;
                    _contacts[key] = (a, b);
                    Notify(a, b, "OnTriggerEnter2D");
                    Notify(b, a, "OnTriggerEnter2D");
                }
            }
            foreach (var pair in _contacts.ToList())
            {
                if (touching.Contains(pair.Key)) continue;
                _contacts.Remove(pair.Key);
                var (a, b) = pair.Value;
                Notify(a, b, "OnTriggerExit2D");
                Notify(b, a, "OnTriggerExit2D");
            }
        }

        private static bool Overlaps(Vector3 center, float radius, Collider2D other)
        {
            float dx, dy, r = radius;
            if (other is CircleCollider2D circle)
            {
                var c = circle.WorldCenter;
                dx = center.x - c.x;
                dy = center.y - c.y;
                r += circle.WorldRadius;
            }
            else if (other is BoxCollider2D box)
            {
                var c = box.transform.TransformPoint(new Vector3(box.offset.x, box.offset.y, 0f));
                // Box colliders ignore rotation here, unlike Unity, which tests the rotated box.
                var half = box.WorldHalfSize;
                dx = center.x - Mathf.Clamp(center.x, c.x - half.x, c.x + half.x);
                dy = center.y - Mathf.Clamp(center.y, c.y - half.y, c.y + half.y);
            }
            else
            {
                return false;
            }
            return dx * dx + dy * dy < r * r;
        }

        private static void Notify(Collider2D target, Collider2D other, string message)
        {
            if (Object.IsNull(target) || !target.gameObject.activeInHierarchy) return;
            foreach (var c in target.gameObject.ComponentList.ToList())
            {
                if (c is MonoBehaviour mb && mb._awoken && !mb._destroyed) Lifecycle.Send(mb, message, other);
            }
        }
    }
}
