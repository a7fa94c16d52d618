// Stand-in for Unity's GameObject: a named holder of components with an active flag, a layer and a scene.
using System;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool activeFlag = true;
        internal bool dontDestroyOnLoad;
        internal bool asset;
        internal string sceneName;
        private Transform transformComponent;

        public int layer;
        public string tag = "Untagged";

        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string name) : this(name, true)
        {
        }

        public GameObject(string name, params Type[] components) : this(name, true)
        {
            foreach (Type t in components)
            {
                AddComponent(t);
            }
        }

        internal GameObject(string name, bool withTransform)
        {
            this.name = name;
            sceneName = SceneManager.GetActiveScene().name;
            Engine.Register(this);
            if (withTransform)
            {
                transformComponent = (Transform)Engine.CreateComponent(this, typeof(Transform));
            }
        }

        public Transform transform
        {
            get { return transformComponent; }
            internal set { transformComponent = value; }
        }

        public GameObject gameObject
        {
            get { return this; }
        }

        public Scene scene
        {
            get { return new Scene(transform.root.gameObject.dontDestroyOnLoad ? "DontDestroyOnLoad" : transform.root.gameObject.sceneName); }
        }

        public bool activeSelf
        {
            get { return activeFlag; }
        }

        // A prefab (Engine.MakePrefab) counts as active from its own root, as Unity's assets do for lookups.
        public bool activeInHierarchy
        {
            get
            {
                Transform parent = transform != null ? transform.parent : null;
                // A destroyed object reads as inactive here, while Unity throws a
                // MissingReferenceException when a destroyed GameObject is accessed.
                return activeFlag && !destroyed && (asset || parent == null || parent.gameObject.activeInHierarchy);
            }
        }

        // Part of a prefab: it gets no messages and no finder sees it.
        internal bool IsAsset
        {
            get
            {
                for (Transform t = transform; t != null; t = t.parent)
                {
                    if (t.gameObject.asset)
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        public void SetActive(bool value)
        {
            if (activeFlag == value)
            {
                return;
            }
            bool wasActive = activeInHierarchy;
            activeFlag = value;
            Engine.ActivationChanged(this, wasActive);
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        public Component AddComponent(Type componentType)
        {
            // A RectTransform takes the place of the Transform, keeping the hierarchy.
            if (typeof(Transform).IsAssignableFrom(componentType))
            {
                if (componentType.IsInstanceOfType(transform))
                {
                    return transform;
                }
                Transform old = transform;
                Transform replacement = (Transform)Engine.CreateComponent(this, componentType, old);
                old.ReplaceWith(replacement);
                components.Remove(old);
                transformComponent = replacement;
                return replacement;
            }
            // The components it requires come first, as in Unity.
            foreach (RequireComponent req in componentType.GetCustomAttributes(typeof(RequireComponent), true))
            {
                foreach (Type t in new[] { req.m_Type0, req.m_Type1, req.m_Type2 })
                {
                    if (t != null && GetComponent(t) == null)
                    {
                        AddComponent(t);
                    }
                }
            }
            Component added = Engine.CreateComponent(this, componentType);
            Engine.ComponentAdded(added);
            return added;
        }

        public T GetComponent<T>()
        {
            Component c = GetComponent(typeof(T));
            return c == null ? default(T) : (T)(object)c;
        }

        public Component GetComponent(Type type)
        {
            foreach (Component c in components)
            {
                if (c != null && type.IsInstanceOfType(c))
                {
                    return c;
                }
            }
            return null;
        }

        public T[] GetComponents<T>()
        {
            List<T> found = new List<T>();
            foreach (Component c in components)
            {
                if (c != null && c is T t)
                {
                    found.Add(t);
                }
            }
            return found.ToArray();
        }

        public T GetComponentInChildren<T>()
        {
            return GetComponentInChildren<T>(false);
        }

        public T GetComponentInChildren<T>(bool includeInactive)
        {
            T[] all = GetComponentsInChildren<T>(includeInactive);
            return all.Length > 0 ? all[0] : default(T);
        }

        public T[] GetComponentsInChildren<T>()
        {
            return GetComponentsInChildren<T>(false);
        }

        // Depth first, this object first; inactive objects only when asked for.
        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            List<T> found = new List<T>();
            collectInChildren(this, includeInactive, found);
            return found.ToArray();
        }

        private static void collectInChildren<T>(GameObject go, bool includeInactive, List<T> found)
        {
            if (!includeInactive && !go.activeInHierarchy)
            {
                return;
            }
            found.AddRange(go.GetComponents<T>());
            foreach (Transform child in go.transform.children)
            {
                if (child != null)
                {
                    collectInChildren(child.gameObject, includeInactive, found);
                }
            }
        }

        // This object and its parents; only active objects, as in Unity before 2021.
        public T GetComponentInParent<T>()
        {
            for (Transform t = transform; t != null; t = t.parent)
            {
                if (!t.gameObject.activeInHierarchy)
                {
                    continue;
                }
                T c = t.gameObject.GetComponent<T>();
                if (c != null)
                {
                    return c;
                }
            }
            return default(T);
        }

        public static GameObject Find(string name)
        {
            // Only the whole name is matched, so a name containing '/' is not read as a path
            // through the hierarchy, as Unity's GameObject.Find reads it.
            foreach (GameObject go in Engine.GameObjects)
            {
                if (go != null && go.activeInHierarchy && go.name == name)
                {
                    return go;
                }
            }
            return null;
        }
    }
}
