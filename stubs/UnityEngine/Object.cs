// Stand-in for UnityEngine.Object, GameObject, Component, MonoBehaviour, Transform and Resources: the engine's
// live objects, destruction at once (a destroyed object equals null), hierarchy, activity and world poses.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public enum HideFlags
    {
        DontSave = 52
    }

    public class Object
    {
        internal static readonly List<Object> Live = new List<Object>();
        private bool destroyed;

        public Object()
        {
            Live.Add(this);
        }

        public string name { get; set; }

        public HideFlags hideFlags { get; set; }

        public static bool operator ==(Object left, Object right)
        {
            bool leftMissing = (object)left == null || left.destroyed;
            bool rightMissing = (object)right == null || right.destroyed;
            return leftMissing || rightMissing ? leftMissing && rightMissing : ReferenceEquals(left, right);
        }

        public static bool operator !=(Object left, Object right) => !(left == right);

        /// <summary>
        /// Equals compares references only, so a destroyed object is not Equals(null) here. In
        /// Unity, Equals treats a destroyed object as null, in the same way that == does.
        /// </summary>
        public override bool Equals(object other) => ReferenceEquals(this, other);

        public override int GetHashCode() => base.GetHashCode();

        public static void Destroy(Object target)
        {
            if (target == null)
                return;
            target.destroyed = true;
            Live.Remove(target);
            target.OnDestroyed();
        }

        public static void DontDestroyOnLoad(Object target)
        {
            if (target is GameObject gameObject)
                gameObject.OwnScene = SceneManager.Kept;
        }

        internal virtual void OnDestroyed()
        {
        }
    }

    public static class Resources
    {
        public static T[] FindObjectsOfTypeAll<T>() where T : Object => Object.Live.OfType<T>().ToArray();
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> Components = new List<Component>();
        private bool activeSelf = true;

        public GameObject(string name)
        {
            this.name = name;
            this.OwnScene = SceneManager.Active;
            this.transform = this.AddComponent<Transform>();
        }

        public Transform transform { get; }

        public int layer { get; set; }

        public Scene scene => this.transform.parent == null ? this.OwnScene : this.transform.parent.gameObject.scene;

        public bool activeInHierarchy =>
            this.activeSelf && (this.transform.parent == null || this.transform.parent.gameObject.activeInHierarchy);

        internal Scene OwnScene { get; set; }

        /// <summary>
        /// Only the flag changes here. Unity also sends OnEnable or OnDisable to the object's
        /// behaviours.
        /// </summary>
        public void SetActive(bool value)
        {
            this.activeSelf = value;
        }

        public T AddComponent<T>() where T : Component, new()
        {
            T component = new T();
            component.name = this.name;
            component.gameObject = this;
            this.Components.Add(component);
            // Only Awake is sent here, and it is sent even on an inactive object. Unity sends
            // Awake and OnEnable only once the object is active, then Start before its first
            // Update, and the frame loop never sends Start.
            if (component is MonoBehaviour behaviour)
                behaviour.Send("Awake");
            return component;
        }

        internal override void OnDestroyed()
        {
            foreach (Transform child in this.transform.Children.ToArray())
                Destroy(child.gameObject);
            foreach (Component component in this.Components)
                Destroy(component);
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }

        public Transform transform => this.gameObject.transform;

        public T[] GetComponentsInChildren<T>(bool includeInactive) where T : Component
        {
            List<T> found = new List<T>();
            this.transform.Collect(found, includeInactive);
            return found.ToArray();
        }

        /// <summary>
        /// Inactive objects are searched here, whereas Unity's GetComponentInParent&lt;T&gt;()
        /// skips inactive objects.
        /// </summary>
        public T GetComponentInParent<T>() where T : Component
        {
            for (Transform current = this.transform; current != null; current = current.parent)
            {
                T found = current.gameObject.Components.OfType<T>().FirstOrDefault();
                if (found != null)
                    return found;
            }
            return null;
        }
    }

    public class MonoBehaviour : Component
    {
        internal int Order => this.GetType().GetCustomAttribute<DefaultExecutionOrder>()?.order ?? 0;

        internal void Send(string message)
        {
            MethodInfo method = this.GetType().GetMethod(
                message,
                BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic,
                Type.EmptyTypes);
            if (method != null)
                method.Invoke(this, BindingFlags.DoNotWrapExceptions, null, null, null);
        }

        internal override void OnDestroyed()
        {
            this.Send("OnDestroy");
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class DefaultExecutionOrder : Attribute
    {
        public DefaultExecutionOrder(int order)
        {
            this.order = order;
        }

        public int order { get; }
    }

    public sealed class Transform : Component
    {
        internal readonly List<Transform> Children = new List<Transform>();
        private Transform parentTransform;

        public Vector3 localPosition { get; set; }

        public Quaternion localRotation { get; set; } = Quaternion.identity;

        public Transform parent
        {
            get => this.parentTransform;
            set
            {
                // The object keeps its local pose, so its world pose moves with the new parent,
                // and the old parent keeps it in its Children list. Unity's parent setter keeps
                // the world pose and detaches the object from the old parent.
                this.parentTransform = value;
                if (value != null)
                    value.Children.Add(this);
            }
        }

        public Vector3 position
        {
            get => this.parent == null ? this.localPosition : this.parent.position + this.parent.rotation * this.localPosition;
            set => this.localPosition = this.parent == null
                ? value
                : Quaternion.Inverse(this.parent.rotation) * (value - this.parent.position);
        }

        public Quaternion rotation
        {
            get => this.parent == null ? this.localRotation : this.parent.rotation * this.localRotation;
            set => this.localRotation = this.parent == null ? value : Quaternion.Inverse(this.parent.rotation) * value;
        }

        public Vector3 forward => this.rotation * Vector3.forward;

        public void SetPositionAndRotation(Vector3 position, Quaternion rotation)
        {
            this.position = position;
            this.rotation = rotation;
        }

        public bool IsChildOf(Transform ancestor)
        {
            for (Transform current = this; current != null; current = current.parent)
            {
                if (current == ancestor)
                    return true;
            }
            return false;
        }

        internal void Collect<T>(List<T> found, bool includeInactive) where T : Component
        {
            if (!includeInactive && !this.gameObject.activeInHierarchy)
                return;
            found.AddRange(this.gameObject.Components.OfType<T>());
            foreach (Transform child in this.Children)
                child.Collect(found, includeInactive);
        }
    }
}
