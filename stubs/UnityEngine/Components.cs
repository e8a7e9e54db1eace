// A plain stand-in for the Unity engine, not the engine: physics, particles, renderers, sound,
// camera, gizmos and the UI pieces the game's scripts call. Renderers and sound print or keep
// what they are given.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Rigidbody2D : Component
    {
        // Moves the transform after FixedUpdate; no gravity.
        public Vector2 velocity;
    }

    public class Collider2D : Behaviour
    {
        public Vector2 offset;
        internal virtual Vector2 Size => new Vector2();

        public Bounds bounds {
            get {
                var s = new Vector3(Math.Abs(transform.localScale.x), Math.Abs(transform.localScale.y), 1);
                return new Bounds(transform.position + Vector3.Scale(offset, s), Vector3.Scale(Size, s));
            }
        }
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size = new Vector2(1, 1);
        internal override Vector2 Size => size;
    }

    public struct RaycastHit2D
    {
        public Collider2D collider;
        public float distance;
        public static implicit operator bool(RaycastHit2D hit) => hit.collider != null;
    }

    public static class Physics2D
    {
        static IEnumerable<Collider2D> Colliders(int layerMask) =>
            Engine.objects.Where(g => !g.destroyed && (layerMask & 1 << g.layer) != 0).SelectMany(g => g.components.OfType<Collider2D>());

        public static Collider2D[] OverlapCircleAll(Vector2 point, float radius, int layerMask) => Colliders(layerMask).Where(c => {
            Bounds b = c.bounds;
            float dx = point.x - Math.Clamp(point.x, b.min.x, b.max.x), dy = point.y - Math.Clamp(point.y, b.min.y, b.max.y);
            return dx * dx + dy * dy <= radius * radius;
        }).ToArray();

        /// <summary>
        /// The angle argument is ignored here, unlike Unity, which rotates the box by it.
        /// </summary>
        public static Collider2D OverlapBox(Vector2 point, Vector2 size, float angle, int layerMask) => Colliders(layerMask).FirstOrDefault(c =>
            Math.Abs(point.x - c.bounds.center.x) * 2 < size.x + c.bounds.size.x && Math.Abs(point.y - c.bounds.center.y) * 2 < size.y + c.bounds.size.y);

        // The nearest box the ray enters within distance.
        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance, int layerMask)
        {
            var hit = new RaycastHit2D { distance = distance };
            foreach (Collider2D c in Colliders(layerMask)) {
                Bounds b = c.bounds;
                float near = 0, far = distance;
                for (int axis = 0; axis < 2 && near <= far; axis++) {
                    float o = axis == 0 ? origin.x : origin.y, d = axis == 0 ? direction.x : direction.y;
                    float lo = axis == 0 ? b.min.x : b.min.y, hi = axis == 0 ? b.max.x : b.max.y;
                    if (d == 0) {
                        if (o < lo || o > hi) far = -1;
                        continue;
                    }
                    float t1 = (lo - o) / d, t2 = (hi - o) / d;
                    near = Math.Max(near, Math.Min(t1, t2));
                    far = Math.Min(far, Math.Max(t1, t2));
                }
                if (near <= far && (hit.collider is null || near < hit.distance))
                    hit = new RaycastHit2D { collider = c, distance = near };
            }
            return hit;
        }
    }

    public class ParticleSystem : Component
    {
        internal float duration = 1, startLifetime = 1, startSize = 1, startSpeed = 1, time = float.PositiveInfinity;

        public struct MainModule
        {
            internal ParticleSystem ps;
            public float duration { get => ps.duration; set => ps.duration = value; }
            public float startLifetime { get => ps.startLifetime; set => ps.startLifetime = value; }
            public float startSize { get => ps.startSize; set => ps.startSize = value; }
            public float startSpeed { get => ps.startSpeed; set => ps.startSpeed = value; }
        }

        public MainModule main => new MainModule { ps = this };
        public void Play() => time = 0;
        // Stopped until played, and again once duration has passed.
        public bool isStopped => time >= duration;
    }

    public class ParticleSystemRenderer : Component { public string sortingLayerName = "Default"; }
    public class TrailRenderer : Component { }

    public class SpriteRenderer : Component
    {
        public Color color = Color.white;
        // Stand-in only: the sprite's size in units.
        public Vector2 size = new Vector2(1, 1);
        public Bounds bounds => new Bounds(transform.position, new Vector3(size.x * Math.Abs(transform.localScale.x), size.y * Math.Abs(transform.localScale.y), 0));
    }

    public class Animator : Behaviour
    {
        internal Dictionary<string, object> parameters = new Dictionary<string, object>();
        public void SetFloat(string name, float value) => parameters[name] = value;
        public void SetBool(string name, bool value) => parameters[name] = value;
    }

    public class AudioSource : Behaviour
    {
        public float pitch = 1, volume = 1;
        public void Play() => Console.WriteLine($"[sound] {gameObject.name} pitch {pitch:F2} volume {volume:F2}");
    }

    public class Camera : Behaviour
    {
        public float orthographicSize = 5, aspect = 16 / 9f;
        public static Camera main => GameObject.FindGameObjectWithTag("MainCamera")?.GetComponent<Camera>();
    }

    public static class Gizmos
    {
        public static Color color = Color.white;
        public static void DrawSphere(Vector3 center, float radius) => Console.WriteLine($"[gizmo] sphere {center} r {radius:F2} {color}");
        public static void DrawWireSphere(Vector3 center, float radius) => Console.WriteLine($"[gizmo] wire sphere {center} r {radius:F2} {color}");
        public static void DrawLine(Vector3 from, Vector3 to) => Console.WriteLine($"[gizmo] line {from} to {to} {color}");
    }
}

namespace UnityEngine.UI
{
    public class Slider : Behaviour
    {
        public float maxValue = 1;
        float current;
        public float value { get => current; set => current = Math.Clamp(value, 0, maxValue); }
    }
}

namespace TMPro
{
    public abstract class TMP_InputValidator : UnityEngine.ScriptableObject
    {
        public abstract char Validate(ref string text, ref int pos, char ch);
    }
}
