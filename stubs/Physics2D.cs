// Stand-in for the Unity engine, not Unity itself: plain 2D physics. Bodies move by their velocity, colliders are
// boxes and circles at their transform (not scaled), and overlaps send the trigger and collision messages; colliders
// do not push each other apart.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Rigidbody2D : Component
    {
        public Vector2 velocity;
        /// <summary>
        /// It is stored but never applied, so bodies here do not rotate.
        /// </summary>
        public float angularVelocity;
        public float mass = 1;
        public float drag;

        public Vector2 position
        {
            get => transform.position;
            set => transform.position = new Vector3(value.x, value.y, transform.position.z);
        }

        /// <summary>
        /// The body moves at once, whereas Unity applies MovePosition during the next physics step.
        /// </summary>
        public void MovePosition(Vector2 position) => this.position = position;

        public void AddForce(Vector2 force) => velocity += force * (Time.fixedDeltaTime / mass);
    }

    public abstract class Collider2D : Behaviour
    {
        public bool isTrigger;
        internal virtual Vector2 halfSize => default;
        internal virtual float rounding => 0;

        // Signed: negative when the two overlap.
        public ColliderDistance2D Distance(Collider2D other)
        {
            Vector2 between = (Vector2)transform.position - other.transform.position;
            Vector2 half = halfSize + other.halfSize;
            float dx = MathF.Abs(between.x) - half.x, dy = MathF.Abs(between.y) - half.y;
            float outside = new Vector2(MathF.Max(dx, 0), MathF.Max(dy, 0)).magnitude;
            return new ColliderDistance2D { distance = outside + MathF.Min(MathF.Max(dx, dy), 0) - rounding - other.rounding };
        }

        public int OverlapCollider(ContactFilter2D contactFilter, List<Collider2D> results)
        {
            results.Clear();
            results.AddRange(Object.FindObjectsOfType<Collider2D>()
                .Where(c => c != this && c.enabled && (contactFilter.useTriggers || !c.isTrigger) && Distance(c).distance < 0));
            return results.Count;
        }
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size = new Vector2(1, 1);
        internal override Vector2 halfSize => size * 0.5f;
    }

    public class CircleCollider2D : Collider2D
    {
        public float radius = 0.5f;
        internal override float rounding => radius;
    }

    public struct ColliderDistance2D
    {
        public float distance;
    }

    public struct ContactFilter2D
    {
        public bool useTriggers;
    }

    public struct ContactPoint2D
    {
        public Collider2D collider, otherCollider;
    }

    public class Collision2D
    {
        internal Collider2D collider, otherCollider;
        public GameObject gameObject => collider.gameObject;

        public int GetContacts(List<ContactPoint2D> contacts)
        {
            contacts.Clear();
            contacts.Add(new ContactPoint2D { collider = collider, otherCollider = otherCollider });
            return 1;
        }
    }

    public static class Physics2D
    {
        static readonly HashSet<(Collider2D, Collider2D)> ignored = new HashSet<(Collider2D, Collider2D)>();
        static HashSet<(Collider2D, Collider2D)> touching = new HashSet<(Collider2D, Collider2D)>();

        public static void IgnoreCollision(Collider2D collider1, Collider2D collider2)
        {
            ignored.Add((collider1, collider2));
            ignored.Add((collider2, collider1));
        }

        internal static void Reset()
        {
            ignored.Clear();
            touching.Clear();
        }

        // One fixed step: bodies move, then each overlapping pair with a body is told of it.
        internal static void Step()
        {
            foreach (var body in Object.FindObjectsOfType<Rigidbody2D>())
            {
                // No gravity is applied, unlike Unity, where a dynamic body falls by default.
                body.position += body.velocity * Time.fixedDeltaTime;
                body.velocity *= 1 / (1 + body.drag * Time.fixedDeltaTime);
            }
            var colliders = Object.FindObjectsOfType<Collider2D>().Where(c => c.enabled).ToArray();
            var now = new HashSet<(Collider2D, Collider2D)>();
            for (int i = 0; i < colliders.Length; i++)
                for (int j = i + 1; j < colliders.Length; j++)
                {
                    Collider2D a = colliders[i], b = colliders[j];
                    var bodyA = a.gameObject.GetComponentInParent<Rigidbody2D>();
                    var bodyB = b.gameObject.GetComponentInParent<Rigidbody2D>();
                    if ((bodyA != null || bodyB != null) && bodyA != bodyB && !ignored.Contains((a, b)) && a.Distance(b).distance < 0)
                        now.Add((a, b));
                }
            foreach (var (a, b) in touching.Where(pair => !now.Contains(pair) && (pair.Item1.isTrigger || pair.Item2.isTrigger)))
                TellBoth(a, b, "OnTriggerExit2D");
            foreach (var (a, b) in now)
            {
                bool entered = !touching.Contains((a, b));
                if (a.isTrigger || b.isTrigger)
                {
                    if (entered)
                        TellBoth(a, b, "OnTriggerEnter2D");
                    TellBoth(a, b, "OnTriggerStay2D");
                }
                else if (entered)
                {
                    Tell(a, "OnCollisionEnter2D", new Collision2D { collider = b, otherCollider = a });
                    Tell(b, "OnCollisionEnter2D", new Collision2D { collider = a, otherCollider = b });
                }
            }
            touching = now;
        }

        static void TellBoth(Collider2D a, Collider2D b, string message)
        {
            Tell(a, message, b);
            Tell(b, message, a);
        }

        static void Tell(Collider2D self, string message, object other)
        {
            // Disabled scripts get nothing here, though Unity also sends collision and trigger
            // messages to disabled MonoBehaviours.
            foreach (var behaviour in self.gameObject.GetComponents<MonoBehaviour>().Where(m => m.isActiveAndEnabled))
                Engine.Send(behaviour, message, other);
        }
    }
}
