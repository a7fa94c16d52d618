// Helpers for building scene objects and prefabs in code, as the editor would have placed them.
using System;
using System.Collections.Generic;
using System.Reflection;
using aldetor;
using aldetor.ui;
using UnityEngine;
using UnityEngine.UI;

namespace Player
{
    public static class Build
    {
        private static readonly Dictionary<string, IScreen> screens = new Dictionary<string, IScreen>();
        private static List<GameObject> sceneRoots;

        // What a scene holds: its objects are built asleep and woken together once all are wired, as a scene loads.
        public static Action Scene(Action build)
        {
            return () =>
            {
                sceneRoots = new List<GameObject>();
                build();
                List<GameObject> roots = sceneRoots;
                sceneRoots = null;
                foreach (GameObject go in roots)
                {
                    go.SetActive(true);
                }
            };
        }

        // A scene object (under the parent, if one is given).
        public static GameObject Obj(string name, Component parent = null)
        {
            GameObject go = new GameObject(name);
            if (parent != null)
            {
                go.transform.SetParent(parent.transform, false);
            }
            else if (sceneRoots != null)
            {
                go.SetActive(false);
                sceneRoots.Add(go);
            }
            return go;
        }

        // A scene object with one component.
        public static T Obj<T>(string name, Component parent = null) where T : Component
        {
            return Add<T>(Obj(name, parent));
        }

        // The object's component of that type, added if it has none.
        public static T Add<T>(GameObject go) where T : Component
        {
            return (T)Add(go, typeof(T));
        }

        public static Component Add(GameObject go, Type type)
        {
            return go.GetComponent(type) ?? go.AddComponent(type);
        }

        // A UI child: a RectTransform and the component.
        public static T Ui<T>(string name, Component parent) where T : Component
        {
            GameObject go = Obj(name, parent);
            go.AddComponent<RectTransform>();
            return typeof(T) == typeof(RectTransform) || typeof(T) == typeof(Transform) ? go.GetComponent<T>() : Add<T>(go);
        }

        // A prefab: an asset outside every scene that never wakes; Instantiate and the pools copy it. With an id it is a
        // Prefetchable.
        public static T Prefab<T>(string name, string id = null) where T : Component
        {
            GameObject go = new GameObject(name);
            Engine.MakePrefab(go);
            if (id != null)
            {
                go.AddComponent<Prefetchable>().Id = id;
            }
            return Add<T>(go);
        }

        // A screen prefab: a Prefetchable whose id is its name, with its UI fields wired to children. Built once (again after
        // Engine.Reset, which destroys it).
        public static T Screen<T>(string name = null) where T : IScreen
        {
            name = name ?? typeof(T).Name;
            if (!screens.TryGetValue(name, out IScreen screen) || screen == null)
            {
                screen = UiPrefab<T>(name);
                screens[name] = screen;
            }
            return (T)screen;
        }

        // A pooled UI prefab (a screen, a list entry ...): a Prefetchable whose id is its name, with a RectTransform and its
        // UI fields wired to children.
        public static T UiPrefab<T>(string name) where T : Component
        {
            return (T)UiPrefab(typeof(T), name);
        }

        public static Component UiPrefab(Type type, string name)
        {
            Component prefab = Add(Prefab<Prefetchable>(name, name).gameObject, type);
            prefab.gameObject.AddComponent<RectTransform>();
            Animation animation = prefab.GetComponent<Animation>();
            if (animation != null)
            {
                // Missing art: a blank default clip, played when the screen shows.
                animation.clip = new AnimationClip { name = name };
            }
            return Wire(prefab);
        }

        // A screen prefab that the code loads by path (WeakPrefetchableReference): registered with Resources.
        public static WeakPrefetchableReference ScreenRef<T>(string name = null) where T : IScreen
        {
            T screen = Screen<T>(name);
            string path = "Screens/" + screen.name;
            Resources.Register(path, screen.GetComponent<Prefetchable>());
            return new WeakPrefetchableReference("screen-" + screen.name, path, screen.name);
        }

        // Gives every unset field of the component that holds a UI element (a GameObject, Transform, Button, Text,
        // Image, CanvasGroup, TutorialAwareButton, ...) a child object of its own, named after the field.
        public static T Wire<T>(T component, int depth = 0) where T : Component
        {
            foreach (FieldInfo f in component.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public))
            {
                if (f.GetValue(component) is UnityEngine.Object o && o != null)
                {
                    continue;
                }
                Type t = f.FieldType;
                if (t == typeof(GameObject))
                {
                    f.SetValue(component, Ui<RectTransform>(f.Name, component).gameObject);
                }
                else if (isUiPart(t))
                {
                    f.SetValue(component, Ui(f.Name, component, t));
                }
                else if (depth < 2 && isSubUi(t))
                {
                    // An abstract part (a Highlight) gets the first of its kinds.
                    Type kind = t.IsAbstract ? Array.Find(t.Assembly.GetTypes(), k => t.IsAssignableFrom(k) && !k.IsAbstract) : t;
                    f.SetValue(component, Wire(Ui(f.Name, component, kind), depth + 1));
                }
            }
            // Missing art: a blank clip for each clip field, held by the Animations of the component, as the editor adds them.
            foreach (FieldInfo f in component.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public))
            {
                if (f.FieldType == typeof(AnimationClip) && f.GetValue(component) == null)
                {
                    AnimationClip clip = new AnimationClip { name = f.Name };
                    f.SetValue(component, clip);
                    foreach (Animation animation in component.GetComponentsInChildren<Animation>(true))
                    {
                        animation.AddClip(clip, clip.name);
                    }
                }
            }
            return component;
        }

        private static Component Ui(string name, Component parent, Type type)
        {
            GameObject go = Obj(name, parent);
            go.AddComponent<RectTransform>();
            if (typeof(Selectable).IsAssignableFrom(type) || type == typeof(TutorialAwareButton))
            {
                // A button's target graphic: the Image that Button.image gives.
                go.AddComponent<Image>();
            }
            return type == typeof(Transform) || type == typeof(RectTransform) ? go.transform : Add(go, type);
        }

        // A part of the game's own UI (a badge, a highlight, a button with a label ...), not a screen or a prefab.
        private static bool isSubUi(Type t)
        {
            return typeof(MonoBehaviour).IsAssignableFrom(t) && t.Namespace != null && t.Namespace.StartsWith("aldetor")
                && !typeof(IScreen).IsAssignableFrom(t) && t != typeof(Prefetchable);
        }

        private static bool isUiPart(Type t)
        {
            return t == typeof(Transform) || t == typeof(RectTransform) || t == typeof(CanvasGroup) || t == typeof(Animation)
                || (typeof(Graphic).IsAssignableFrom(t) && !t.IsAbstract) || typeof(Selectable).IsAssignableFrom(t)
                || t == typeof(TutorialAwareButton) || t == typeof(ScrollRect);
        }
    }
}
