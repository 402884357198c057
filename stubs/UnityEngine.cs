// Stand-in for the parts of the Unity engine that CruiserStatus calls: objects with Unity's
// destroyed-equals-null rule, components, a ray test against box colliders, and EngineLoop, the
// host's part that runs frames and loads scenes. It is no engine: nothing renders or simulates.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        internal bool destroyed;

        public string name { get; set; }

        public static bool operator ==(Object left, Object right)
        {
            bool leftNull = IsNull(left);
            bool rightNull = IsNull(right);

            return leftNull || rightNull
                ? leftNull && rightNull
                : ReferenceEquals(left, right);
        }

        public static bool operator !=(Object left, Object right)
        {
            return !(left == right);
        }

        public override bool Equals(object other)
        {
            // Equals(null) is false here even for a destroyed object, because null is not an
            // Object. Unity's Equals treats a destroyed object as equal to null.
            return other is Object unityObject && this == unityObject;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        private static bool IsNull(Object target)
        {
            return ReferenceEquals(target, null) || target.destroyed;
        }

        /// <summary>
        /// Destroys at once rather than at the end of the frame; OnDestroy runs on each component.
        /// </summary>
        public static void Destroy(Object target)
        {
            if (IsNull(target))
            {
                return;
            }

            if (target is GameObject gameObject)
            {
                foreach (Component component in gameObject.components.ToArray())
                {
                    Destroy(component);
                }

                gameObject.destroyed = true;
                GameObject.live.Remove(gameObject);
                return;
            }

            Component destroyedComponent = (Component)target;
            destroyedComponent.destroyed = true;
            destroyedComponent.gameObject.components.Remove(destroyedComponent);
            EngineLoop.Invoke(destroyedComponent, "OnDestroy");
        }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject gameObject =
                target as GameObject ?? ((Component)target).gameObject;

            // Any object is kept here, a child included. Unity keeps only root objects and warns
            // when given a child.
            gameObject.keptOnLoad = true;
        }

        public static T FindObjectOfType<T>() where T : Object
        {
            return FindObjectsOfType<T>().FirstOrDefault();
        }

        public static T[] FindObjectsOfType<T>() where T : Object
        {
            return GameObject.live
                .SelectMany(gameObject => gameObject.components)
                .OfType<T>()
                .ToArray();
        }
    }

    public class GameObject : Object
    {
        internal static readonly List<GameObject> live = new List<GameObject>();
        internal readonly List<Component> components = new List<Component>();
        internal bool keptOnLoad;

        public GameObject(string name)
        {
            this.name = name;
            live.Add(this);
            transform = AddComponent<Transform>();
        }

        public Transform transform { get; }

        public int layer { get; set; }

        /// <summary>
        /// Runs Awake at once, as Unity does for an active object.
        /// </summary>
        public T AddComponent<T>() where T : Component
        {
            T component = (T)Activator.CreateInstance(typeof(T), true);
            component.gameObject = this;
            component.name = name;
            components.Add(component);
            // Only Awake runs here. Unity also calls OnEnable at once when the object is active.
            EngineLoop.Invoke(component, "Awake");
            return component;
        }

        public T GetComponent<T>() where T : Component
        {
            return components.OfType<T>().FirstOrDefault();
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }

        public Transform transform => gameObject.transform;

        public T GetComponent<T>() where T : Component
        {
            return gameObject.GetComponent<T>();
        }

        public T GetComponentInParent<T>() where T : Component
        {
            for (Transform current = transform; current != null; current = current.parent)
            {
                T found = current.GetComponent<T>();

                if (found != null)
                {
                    return found;
                }
            }

            return null;
        }
    }

    public class MonoBehaviour : Component
    {
        internal bool started;
    }

    /// <summary>
    /// Holds a world position; a parent only links objects for GetComponentInParent.
    /// </summary>
    public class Transform : Component
    {
        public Vector3 position { get; set; }

        public Transform parent { get; set; }
    }

    public class Rigidbody : Component
    {
        public Vector3 velocity { get; set; }
    }

    public class Collider : Component
    {
        public bool isTrigger { get; set; }
    }

    /// <summary>
    /// An axis-aligned box of the given size around its transform's position.
    /// </summary>
    public class BoxCollider : Collider
    {
        public Vector3 size { get; set; } = new Vector3(1f, 1f, 1f);
    }

    public enum QueryTriggerInteraction
    {
        UseGlobal,
        Ignore,
        Collide
    }

    public struct RaycastHit
    {
        public Collider collider { get; internal set; }
    }

    public static class Physics
    {
        /// <summary>
        /// Every box collider on a layer in the mask that the ray enters within maxDistance; a ray
        /// that starts inside a box does not hit it, as in Unity.
        /// </summary>
        public static RaycastHit[] RaycastAll(
            Vector3 origin,
            Vector3 direction,
            float maxDistance,
            int layerMask,
            QueryTriggerInteraction queryTriggerInteraction)
        {
            Vector3 unit = direction * (1f / direction.magnitude);
            List<RaycastHit> hits = new List<RaycastHit>();

            foreach (BoxCollider box in Object.FindObjectsOfType<BoxCollider>())
            {
                if ((layerMask & (1 << box.gameObject.layer)) == 0 ||
                    (box.isTrigger && queryTriggerInteraction == QueryTriggerInteraction.Ignore))
                {
                    continue;
                }

                float entry = 0f;
                float exit = float.PositiveInfinity;
                float[] start = { origin.x, origin.y, origin.z };
                float[] step = { unit.x, unit.y, unit.z };
                Vector3 centre = box.transform.position;
                float[] low = { centre.x - box.size.x / 2f, centre.y - box.size.y / 2f, centre.z - box.size.z / 2f };
                float[] high = { centre.x + box.size.x / 2f, centre.y + box.size.y / 2f, centre.z + box.size.z / 2f };
                bool inside = true;

                for (int axis = 0; axis < 3; axis++)
                {
                    inside &= start[axis] > low[axis] && start[axis] < high[axis];

                    if (step[axis] == 0f)
                    {
                        if (start[axis] < low[axis] || start[axis] > high[axis])
                        {
                            exit = -1f;
                        }

                        continue;
                    }

                    float near = (low[axis] - start[axis]) / step[axis];
                    float far = (high[axis] - start[axis]) / step[axis];
                    entry = Math.Max(entry, Math.Min(near, far));
                    exit = Math.Min(exit, Math.Max(near, far));
                }

                if (!inside && entry <= exit && entry <= maxDistance)
                {
                    // Each hit carries only its collider, and only box colliders can be hit. Unity
                    // tests every collider shape and also fills in the hit point, normal and
                    // distance.
                    hits.Add(new RaycastHit { collider = box });
                }
            }

            return hits.ToArray();
        }
    }

    public struct Vector2
    {
        public float x;
        public float y;

        public Vector2(float x, float y)
        {
            this.x = x;
            this.y = y;
        }

        public static Vector2 operator +(Vector2 left, Vector2 right)
        {
            return new Vector2(left.x + right.x, left.y + right.y);
        }

        public static Vector2 operator -(Vector2 left, Vector2 right)
        {
            return new Vector2(left.x - right.x, left.y - right.y);
        }
    }

    public struct Vector3
    {
        public float x;
        public float y;
        public float z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static Vector3 up => new Vector3(0f, 1f, 0f);

        public static Vector3 down => new Vector3(0f, -1f, 0f);

        public float magnitude => (float)Math.Sqrt(x * x + y * y + z * z);

        public static Vector3 operator +(Vector3 left, Vector3 right)
        {
            return new Vector3(left.x + right.x, left.y + right.y, left.z + right.z);
        }

        public static Vector3 operator *(Vector3 vector, float factor)
        {
            return new Vector3(vector.x * factor, vector.y * factor, vector.z * factor);
        }
    }

    public static class Mathf
    {
        public static float Lerp(float from, float to, float t)
        {
            return from + (to - from) * Math.Max(0f, Math.Min(1f, t));
        }

        public static int Max(int left, int right)
        {
            return Math.Max(left, right);
        }

        public static int Clamp(int value, int min, int max)
        {
            return Math.Max(min, Math.Min(max, value));
        }

        public static int RoundToInt(float value)
        {
            return (int)Math.Round(value);
        }
    }

    public static class Time
    {
        public static float unscaledTime { get; internal set; }

        public static int frameCount { get; internal set; }
    }

    /// <summary>
    /// The host's part of the engine: runs frames over live behaviours and loads scenes.
    /// </summary>
    public static class EngineLoop
    {
        private static Event pendingEvent;

        /// <summary>
        /// Queues one mouse event for the next frame's OnGUI; GUI positions count from the top left.
        /// </summary>
        public static void Mouse(EventType type, Vector2 position)
        {
            pendingEvent = new Event { type = type, mousePosition = position };
        }

        /// <summary>
        /// Advances the clocks, runs Start once and then Update on each live behaviour, then OnGUI
        /// with the queued mouse event or a repaint, recording what it draws in GUI.Drawn.
        /// </summary>
        public static void Frame(float deltaTime = 1f / 60f)
        {
            Time.frameCount++;
            Time.unscaledTime += deltaTime;

            foreach (MonoBehaviour behaviour in Live())
            {
                if (!behaviour.started)
                {
                    behaviour.started = true;
                    Invoke(behaviour, "Start");
                }

                Invoke(behaviour, "Update");
            }

            // OnGUI runs once per frame here, with a single event. Unity calls it several times a
            // frame, sending a Layout event ahead of each other event.
            Event.current = pendingEvent ?? new Event { type = EventType.Repaint };
            pendingEvent = null;
            GUI.Drawn.Clear();

            foreach (MonoBehaviour behaviour in Live())
            {
                Invoke(behaviour, "OnGUI");
            }
        }

        /// <summary>
        /// Destroys every object that DontDestroyOnLoad did not keep, then raises sceneLoaded.
        /// </summary>
        public static void LoadScene(string sceneName)
        {
            foreach (GameObject gameObject in GameObject.live.Where(item => !item.keptOnLoad).ToArray())
            {
                Object.Destroy(gameObject);
            }

            SceneManagement.SceneManager.RaiseSceneLoaded(
                new SceneManagement.Scene(sceneName),
                SceneManagement.LoadSceneMode.Single);
        }

        /// <summary>
        /// Destroys every object, kept ones too, as quitting the game does.
        /// </summary>
        public static void DestroyAll()
        {
            foreach (GameObject gameObject in GameObject.live.ToArray())
            {
                Object.Destroy(gameObject);
            }
        }

        internal static void Invoke(Object target, string methodName)
        {
            MethodInfo method = target.GetType().GetMethod(
                methodName,
                BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);

            method?.Invoke(
                target,
                BindingFlags.DoNotWrapExceptions,
                null,
                null,
                null);
        }

        private static IEnumerable<MonoBehaviour> Live()
        {
            return Object.FindObjectsOfType<MonoBehaviour>().Where(behaviour => behaviour != null);
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public Scene(string name)
        {
            this.name = name;
        }

        public string name { get; }
    }

    public enum LoadSceneMode
    {
        Single,
        Additive
    }

    public static class SceneManager
    {
        public static event Action<Scene, LoadSceneMode> sceneLoaded;

        internal static void RaiseSceneLoaded(Scene scene, LoadSceneMode mode)
        {
            sceneLoaded?.Invoke(scene, mode);
        }
    }
}
