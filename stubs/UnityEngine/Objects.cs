// Stands in for the game engine's object model (UnityEngine.Object, GameObject, Component,
// Behaviour, MonoBehaviour, coroutines): the members the renderer scripts call, plus the few
// internal ones the player program uses to run frames.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

// The player program runs the frames through the internal members.
[assembly: InternalsVisibleTo("TobiiAvatarCamera")]

namespace UnityEngine
{
    public class Object
    {
        private static readonly List<Object> live = new List<Object>();
        private bool destroyed;

        protected Object()
        {
            live.Add(this);
        }

        public virtual string name { get; set; }

        private static bool IsAlive(Object o) => !ReferenceEquals(o, null) && !o.destroyed;

        public static implicit operator bool(Object o) => IsAlive(o);

        /// <summary>
        /// A destroyed object compares equal to null, as the scripts' singleton checks expect.
        /// </summary>
        public static bool operator ==(Object a, Object b)
        {
            if (!IsAlive(a) || !IsAlive(b))
                return !IsAlive(a) && !IsAlive(b);
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);

        public override bool Equals(object other) => other is Object o ? this == o : other == null && !IsAlive(this);

        public override int GetHashCode() => base.GetHashCode();

        public static void Destroy(Object obj)
        {
            if (IsAlive(obj))
                obj.OnDestroyObject();
        }

        internal virtual void OnDestroyObject()
        {
            destroyed = true;
            live.Remove(this);
        }

        public static T Instantiate<T>(T original) where T : Object
        {
            if (!IsAlive(original))
                throw new ArgumentException("The Object you want to instantiate is null.");
            return (T)original.Clone();
        }

        internal virtual Object Clone()
        {
            var copy = (Object)MemberwiseClone();
            live.Add(copy);
            return copy;
        }

        /// <summary>
        /// Live objects of the type whose game object is active, in creation order.
        /// </summary>
        public static T[] FindObjectsOfType<T>() where T : Object
        {
            return live.OfType<T>().Where(o => !(o is Component c) || c.gameObject.activeInHierarchy).ToArray();
        }
    }

    public class ScriptableObject : Object
    {
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        private bool active = true;

        public GameObject(string name)
        {
            this.name = name;
            Attach(new Transform());
        }

        public string tag { get; set; } = "Untagged";

        public Transform transform => (Transform)components[0];

        public GameObject gameObject => this;

        public bool activeSelf => active;

        public bool activeInHierarchy => active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        private void Attach(Component component)
        {
            component.gameObject = this;
            components.Add(component);
        }

        public T AddComponent<T>() where T : Component
        {
            var component = (T)Activator.CreateInstance(typeof(T));
            Attach(component);
            if (activeInHierarchy && component is MonoBehaviour behaviour)
                behaviour.Wake();
            return component;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        public bool TryGetComponent<T>(out T component)
        {
            component = GetComponent<T>();
            return component != null;
        }

        public void GetComponentsInChildren<T>(List<T> results)
        {
            results.Clear();
            Collect(transform, results);
        }

        private static void Collect<T>(Transform t, List<T> results)
        {
            if (!t.gameObject.activeSelf)
                return;
            results.AddRange(t.gameObject.components.OfType<T>());
            foreach (var child in t.children)
                Collect(child, results);
        }

        /// <summary>
        /// Activating wakes the behaviours added while inactive, the way a loaded scene's objects
        /// get their serialized values before Awake runs.
        /// </summary>
        public void SetActive(bool value)
        {
            if (active == value)
                return;
            active = value;
            foreach (var behaviour in Hierarchy().OfType<MonoBehaviour>())
            {
                if (value)
                    behaviour.Wake();
                else if (behaviour.enabled)
                    behaviour.Call("OnDisable");
            }
        }

        private IEnumerable<Component> Hierarchy()
        {
            return components.Concat(transform.children.ToArray().SelectMany(c => c.gameObject.Hierarchy()));
        }

        internal override void OnDestroyObject()
        {
            foreach (var child in transform.children.ToArray())
                child.gameObject.OnDestroyObject();
            transform.SetParent(null, true);
            foreach (var component in components.ToArray())
                component.OnDestroyObject();
            base.OnDestroyObject();
        }

        internal override Object Clone()
        {
            var copy = new GameObject(name + "(Clone)");
            foreach (var component in components.Skip(1))
            {
                var c = (Component)component.Clone();
                copy.Attach(c);
            }
            copy.transform.localPosition = transform.localPosition;
            copy.transform.localRotation = transform.localRotation;
            copy.transform.localScale = transform.localScale;
            foreach (var child in transform.children)
                ((GameObject)child.gameObject.Clone()).transform.SetParent(copy.transform, false);
            return copy;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }

        public Transform transform => gameObject.transform;

        public override string name
        {
            get => gameObject?.name;
            set => gameObject.name = value;
        }

        public T GetComponent<T>() => gameObject.GetComponent<T>();

        public bool TryGetComponent<T>(out T component) => gameObject.TryGetComponent(out component);

        internal override void OnDestroyObject()
        {
            gameObject.components.Remove(this);
            base.OnDestroyObject();
        }
    }

    public class Behaviour : Component
    {
        private bool isEnabled = true;

        internal bool awake;

        public bool enabled
        {
            get => isEnabled;
            set
            {
                if (isEnabled == value)
                    return;
                isEnabled = value;
                if (awake && gameObject.activeInHierarchy && this is MonoBehaviour behaviour)
                    behaviour.Call(value ? "OnEnable" : "OnDisable");
            }
        }
    }

    public class MonoBehaviour : Behaviour
    {
        private static readonly List<Coroutine> coroutines = new List<Coroutine>();

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            var coroutine = new Coroutine(this, routine);
            // Runs to its first yield at once.
            if (coroutine.MoveNext())
                coroutines.Add(coroutine);
            return coroutine;
        }

        internal void Wake()
        {
            if (!awake)
            {
                awake = true;
                Call("Awake");
            }
            if (enabled && gameObject.activeInHierarchy)
                Call("OnEnable");
        }

        internal override void OnDestroyObject()
        {
            Call("OnDestroy");
            base.OnDestroyObject();
        }

        /// <summary>
        /// Calls a message method (Awake, Start, Update ...) the script declares, public or not;
        /// an exception is logged and does not reach the caller.
        /// </summary>
        internal void Call(string message)
        {
            for (var type = GetType(); type != typeof(MonoBehaviour); type = type.BaseType)
            {
                var method = type.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly,
                    null, Type.EmptyTypes, null);
                if (method == null)
                    continue;
                try
                {
                    method.Invoke(this, null);
                }
                catch (TargetInvocationException e)
                {
                    Debug.LogException(e.InnerException);
                }
                return;
            }
        }

        /// <summary>
        /// Resumes the coroutines waiting for this point of the frame; those of inactive or
        /// destroyed objects stop.
        /// </summary>
        internal static void RunCoroutines(bool endOfFrame)
        {
            foreach (var coroutine in coroutines.ToArray())
            {
                if (!coroutine.owner || !coroutine.owner.gameObject.activeInHierarchy)
                {
                    coroutines.Remove(coroutine);
                    continue;
                }
                if (coroutine.IsWaiting(endOfFrame))
                    continue;
                if (!coroutine.MoveNext())
                    coroutines.Remove(coroutine);
            }
        }
    }

    public class YieldInstruction
    {
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour owner;
        private readonly IEnumerator routine;
        private float resumeTime;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            this.routine = routine;
        }

        internal bool IsWaiting(bool endOfFrame)
        {
            if (routine.Current is WaitForEndOfFrame)
                return !endOfFrame;
            return endOfFrame || Time.time < resumeTime;
        }

        internal bool MoveNext()
        {
            try
            {
                if (!routine.MoveNext())
                    return false;
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                return false;
            }
            if (routine.Current is WaitForSeconds wait)
                resumeTime = Time.time + wait.seconds;
            return true;
        }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class HeaderAttribute : Attribute
    {
        public HeaderAttribute(string header)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class RangeAttribute : Attribute
    {
        public RangeAttribute(float min, float max)
        {
        }
    }
}
