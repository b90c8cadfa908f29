// Stand-in for the Unity engine, which no registry serves: objects, components and transforms as
// src/ calls them, and the host's side of them (creating, parenting, adding components, prefabs).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Field)]
    public class SerializeField : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class HeaderAttribute : Attribute
    {
        public HeaderAttribute(string header)
        {
        }
    }

    // Not enforced: the host adds what a script needs.
    [AttributeUsage(AttributeTargets.Class)]
    public class RequireComponent : Attribute
    {
        public RequireComponent(Type type)
        {
        }
    }

    public class Object
    {
        // Takes effect at the end of the frame, or t seconds of game time later.
        public static void Destroy(Object obj, float t = 0) => Engine.destroys.Add((obj, Time.time + t));

        // Copies the object and its children into the scene, points the copy's references among its
        // own objects at the copies, and wakes the copy at once.
        public static GameObject Instantiate(GameObject original, Vector3 position, Quaternion rotation)
        {
            var copies = new Dictionary<Object, Object>();
            GameObject copy = original.Copy(null, copies);
            foreach (Component component in copies.Values.OfType<Component>())
            {
                foreach (FieldInfo field in Engine.Declarers(component.GetType()).SelectMany(type => type.GetFields(Engine.Declared)))
                {
                    // Only fields that hold an Object directly are remapped. Arrays and lists are
                    // shared with the original by the shallow copy and still point at its objects,
                    // unlike Unity, which clones serialized arrays and remaps the references in
                    // them.
                    if (field.GetValue(component) is Object target && copies.TryGetValue(target, out Object mapped))
                    {
                        field.SetValue(component, mapped);
                    }
                }
            }

            copy.transform.position = position;
            copy.transform.rotation = rotation;
            foreach (MonoBehaviour behaviour in copies.Values.OfType<MonoBehaviour>().Where(b => b.gameObject.activeInHierarchy))
            {
                Engine.Wake(behaviour);
            }

            return copy;
        }

        internal virtual void Remove()
        {
        }
    }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new();

        public string name;
        public int layer;
        // Host side: an asset (a prefab) and its children stay out of the scene.
        public bool isAsset;

        public GameObject(string name)
        {
            this.name = name;
            components.Add(new Transform { gameObject = this });
            Engine.objects.Add(this);
        }

        public Transform transform => (Transform)components[0];
        public bool activeSelf { get; private set; } = true;
        public bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
        internal bool inScene => transform.parent == null ? !isAsset : transform.parent.gameObject.inScene;

        /// <summary>
        /// Only flips the flag, sending no OnEnable or OnDisable. A behaviour first activated this
        /// way gets Awake at the next Frame, not at once as in Unity.
        /// </summary>
        public void SetActive(bool value) => activeSelf = value;

        public T AddComponent<T>() where T : Component, new()
        {
            // No Awake here: the behaviour wakes at the next Frame, whereas Unity wakes it during
            // AddComponent on an active object.
            var component = new T { gameObject = this };
            components.Add(component);
            return component;
        }

        public T GetComponent<T>() where T : Component => components.OfType<T>().FirstOrDefault();
        public T GetComponentInParent<T>() where T : Component => transform.GetComponentInParent<T>();

        internal GameObject Copy(Transform parent, Dictionary<Object, Object> copies)
        {
            var copy = new GameObject(name) { layer = layer, activeSelf = activeSelf };
            copies[this] = copy;
            copies[transform] = copy.transform;
            copy.transform.parent = parent;
            copy.transform.localPosition = transform.localPosition;
            copy.transform.localRotation = transform.localRotation;
            copy.transform.localScale = transform.localScale;
            foreach (Component component in components.Skip(1))
            {
                copies[component] = component.CopyTo(copy);
            }

            foreach (Transform child in transform.children)
            {
                child.gameObject.Copy(copy.transform, copies);
            }

            return copy;
        }

        internal override void Remove()
        {
            transform.parent = null;
            RemoveTree();
        }

        private void RemoveTree()
        {
            Engine.objects.Remove(this);
            foreach (Transform child in transform.children)
            {
                child.gameObject.RemoveTree();
            }
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;

        // Each looks at its own object first and finds subclasses of T.
        public T GetComponent<T>() where T : Component => gameObject.GetComponent<T>();
        public T GetComponentInParent<T>() where T : Component => GetComponent<T>() ?? transform.parent?.GetComponentInParent<T>();
        /// <summary>
        /// Searches inactive children too, unlike Unity's parameterless GetComponentInChildren,
        /// which skips inactive objects.
        /// </summary>
        public T GetComponentInChildren<T>() where T : Component => GetComponent<T>() ?? transform.children.Select(child => child.GetComponentInChildren<T>()).FirstOrDefault(found => found != null);
        public bool TryGetComponent<T>(out T component) where T : Component => (component = GetComponent<T>()) != null;

        internal Component CopyTo(GameObject owner)
        {
            var copy = (Component)MemberwiseClone();
            copy.gameObject = owner;
            owner.components.Add(copy);
            return copy;
        }

        internal override void Remove() => gameObject.components.Remove(this);
    }

    public class MonoBehaviour : Component
    {
        internal bool awake;
    }

    public class Transform : Component
    {
        private Transform parentTransform;
        internal readonly List<Transform> children = new();

        public Vector3 localPosition { get; set; }
        public Quaternion localRotation { get; set; } = Quaternion.identity;
        public Vector3 localScale { get; set; } = new(1, 1, 1);

        // Setting it keeps the local values, so the host builds a hierarchy as a scene file lists it.
        public Transform parent
        {
            get => parentTransform;
            // Unity's parent setter keeps the world position instead.
            set
            {
                parentTransform?.children.Remove(this);
                parentTransform = value;
                value?.children.Add(this);
            }
        }

        public int childCount => children.Count;
        public Transform GetChild(int index) => children[index];

        public Vector3 localEulerAngles
        {
            get => localRotation.eulerAngles;
            set => localRotation = Quaternion.Euler(value.x, value.y, value.z);
        }

        public Vector3 position
        {
            get => parent == null ? localPosition : parent.position + parent.rotation * localPosition;
            set => localPosition = parent == null ? value : parent.rotation.inverse * (value - parent.position);
        }

        public Quaternion rotation
        {
            get => parent == null ? localRotation : parent.rotation * localRotation;
            set => localRotation = parent == null ? value : parent.rotation.inverse * value;
        }

        public Vector3 forward => rotation * new Vector3(0, 0, 1);
        public Vector3 right => rotation * new Vector3(1, 0, 0);
        public Vector3 up => rotation * new Vector3(0, 1, 0);

        public void LookAt(Vector3 worldPosition, Vector3 worldUp) => rotation = Quaternion.LookRotation(worldPosition - position, worldUp);
    }
}
