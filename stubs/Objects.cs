// A stand-in for the Unity engine: scene objects, components, behaviours, coroutines and the
// player loop, with only what this project calls. It is not Unity.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.InputSystem;

#pragma warning disable CS0660, CS0661 // == follows the destroyed-object rule; Equals stays by reference
namespace UnityEngine
{
    public enum FindObjectsSortMode { None }

    public class Object
    {
        public string name;
        internal bool destroyed;
        internal virtual bool Alive => !destroyed;

        // A destroyed object compares equal to null.
        public static bool operator ==(Object a, Object b) => a is null || !a.Alive ? b is null || !b.Alive : ReferenceEquals(a, b);
        public static bool operator !=(Object a, Object b) => !(a == b);

        public static GameObject Instantiate(GameObject original, Vector3 position, Quaternion rotation, Transform parent = null)
        {
            // Unity clones the whole hierarchy. Here only the object's own components are copied,
            // each by a shallow MemberwiseClone, so children are left behind and reference-type
            // fields are shared with the original.
            GameObject copy = new GameObject(original.name + "(Clone)");
            foreach (Component c in original.components.Skip(1)) copy.components.Add(c.CopyTo(copy));
            copy.transform.SetParent(parent);
            copy.transform.position = position;
            copy.transform.rotation = rotation;
            return copy;
        }

        // Removes the object and all its children from the scene at once.
        public static void Destroy(GameObject obj)
        {
            // Unity delays destruction until after the current Update loop; here the objects are
            // gone before Destroy returns.
            foreach (GameObject g in GameObject.scene) if (g.transform.IsChildOf(obj.transform)) g.destroyed = true;
            GameObject.scene.RemoveAll(g => g.destroyed);
        }

        public static T[] FindObjectsByType<T>(FindObjectsSortMode sortMode) where T : Object =>
            GameObject.scene.SelectMany(g => g.components).OfType<T>().ToArray();

        public static T FindAnyObjectByType<T>() where T : Object => FindObjectsByType<T>(FindObjectsSortMode.None).FirstOrDefault();
    }

    public class GameObject : Object
    {
        internal static readonly List<GameObject> scene = new List<GameObject>();
        internal readonly List<Component> components = new List<Component>();
        public readonly Transform transform;

        public GameObject(string name)
        {
            this.name = name;
            transform = AddComponent<Transform>();
            scene.Add(this);
        }

        // Stand-in only: a prefab template, which is no part of the live scene.
        public static GameObject CreatePrefab(string name)
        {
            GameObject prefab = new GameObject(name);
            scene.Remove(prefab);
            return prefab;
        }

        public T AddComponent<T>() where T : Component, new()
        {
            T c = new T { gameObject = this };
            components.Add(c);
            return c;
        }

        public T GetComponent<T>() where T : Component => components.OfType<T>().FirstOrDefault();
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        internal override bool Alive => gameObject.Alive;

        internal Component CopyTo(GameObject owner)
        {
            Component c = (Component)MemberwiseClone();
            c.gameObject = owner;
            return c;
        }
    }

    public class Transform : Component
    {
        public Vector3 localPosition;
        public Quaternion localRotation = Quaternion.identity;
        public Transform parent { get; private set; }

        public Vector3 position
        {
            get => parent is null ? localPosition : parent.position + parent.rotation * localPosition;
            set => localPosition = parent is null ? value : Quaternion.Inverse(parent.rotation) * (value - parent.position);
        }

        public Quaternion rotation
        {
            get => parent is null ? localRotation : parent.rotation * localRotation;
            set => localRotation = parent is null ? value : Quaternion.Inverse(parent.rotation) * value;
        }

        public Vector3 right => rotation * Vector3.right;
        public Vector3 up => rotation * Vector3.up;
        public Vector3 forward => rotation * Vector3.forward;

        // The world position and rotation stay as they were.
        public void SetParent(Transform newParent)
        {
            Vector3 p = position; Quaternion r = rotation;
            parent = newParent;
            position = p; rotation = r;
        }

        public bool IsChildOf(Transform t) => ReferenceEquals(this, t) || parent is not null && parent.IsChildOf(t);

        public void RotateAround(Vector3 point, Vector3 axis, float angle)
        {
            Quaternion q = Quaternion.AngleAxis(angle, axis);
            position = point + q * (position - point);
            rotation = q * rotation;
        }

        public void Rotate(Vector3 axis, float angle) => localRotation = localRotation * Quaternion.AngleAxis(angle, axis);
    }

    public class MonoBehaviour : Component
    {
        internal bool started;
        internal readonly List<Coroutine> coroutines = new List<Coroutine>();

        // Runs the routine at once up to its first yield.
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            Coroutine c = new Coroutine(routine);
            coroutines.Add(c);
            c.Step();
            return c;
        }

        public void StopCoroutine(Coroutine routine) => routine.done = true;

        // Start, Update and FixedUpdate are found by name, as the engine finds them.
        internal void Call(string method) => GetType().GetMethod(method,
            System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic)?.Invoke(this, null);
    }

    public sealed class WaitForSeconds
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class Coroutine
    {
        readonly IEnumerator routine;
        object waitingOn;
        float resumeTime;
        int yieldFrame = -1;
        internal bool done;

        internal Coroutine(IEnumerator routine) { this.routine = routine; }

        internal void Step()
        {
            // A routine resumes no earlier than the frame after it yielded: a WaitForSeconds once its
            // time has passed, a Coroutine once that one has ended.
            if (done || yieldFrame == Time.frameCount || waitingOn is Coroutine inner && !inner.done || Time.time < resumeTime) return;
            if (!routine.MoveNext()) { done = true; return; }
            waitingOn = routine.Current;
            resumeTime = waitingOn is WaitForSeconds w ? Time.time + w.seconds : 0f;
            yieldFrame = Time.frameCount;
        }
    }

    public static class Time
    {
        public static float time { get; private set; }
        public static float deltaTime { get; private set; }
        public static float fixedDeltaTime = 0.02f;
        public static int frameCount { get; private set; }

        static float fixedTime;

        // Stand-in only: the engine's player loop, one call a frame.
        public static void RunFrame(float frameLength)
        {
            frameCount++;
            deltaTime = frameLength;
            time += frameLength;
            while (fixedTime + fixedDeltaTime <= time)
            {
                // Unlike Unity, Time.time and Time.deltaTime keep the frame's values during
                // FixedUpdate, where Unity gives the fixed time and fixedDeltaTime.
                fixedTime += fixedDeltaTime;
                foreach (MonoBehaviour b in Object.FindObjectsByType<MonoBehaviour>(FindObjectsSortMode.None)) b.Call("FixedUpdate");
                Physics.Step(fixedDeltaTime);
            }
            foreach (MonoBehaviour b in Object.FindObjectsByType<MonoBehaviour>(FindObjectsSortMode.None))
            {
                // Start runs just before a behaviour's first Update, so a behaviour added between
                // frames can get FixedUpdate before Start; Unity runs Start before any
                // FixedUpdate, and also calls Awake, which this stub never calls.
                if (!b.started) { b.started = true; b.Call("Start"); }
                b.Call("Update");
            }
            foreach (MonoBehaviour b in Object.FindObjectsByType<MonoBehaviour>(FindObjectsSortMode.None))
            {
                foreach (Coroutine c in b.coroutines.ToArray()) c.Step();
                b.coroutines.RemoveAll(c => c.done);
            }
            if (Pointer.current != null) Pointer.current.press.wasPressedThisFrame = Pointer.current.press.wasReleasedThisFrame = false;
        }
    }
}
