// A plain stand-in for the Unity engine: its objects, game objects, components and transforms,
// with only the members that the game's scripts and the example call.
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        public string name { get; set; }

        /// <summary>
        /// Clones the original's game object with its children and components. References that
        /// pointed inside the original point at the clone's parts; the clones then wake.
        /// </summary>
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            // Unlike Unity, this stub accepts only a component as the original, since a game
            // object fails the cast. It also ignores the rotation and keeps the source's name
            // where Unity appends "(Clone)".
            GameObject source = ((Component)(Object)original).gameObject;
            var map = new Dictionary<Object, Object>();
            GameObject clone = CloneTree(source, null, map);
            clone.transform.position = position;

            foreach (Object part in map.Values)
            {
                if (part is Component component && !(part is Transform))
                {
                    for (System.Type type = part.GetType(); type != typeof(Object); type = type.BaseType)
                    {
                        foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        {
                            if (field.GetValue(part) is Object target && map.TryGetValue(target, out Object copy))
                            {
                                field.SetValue(part, copy);
                            }
                        }
                    }
                    Engine.Wake(component);
                }
            }
            return (T)map[original];
        }

        private static GameObject CloneTree(GameObject source, Transform parent, Dictionary<Object, Object> map)
        {
            var clone = new GameObject(source.name);
            clone.SetActive(source.activeSelf);
            clone.transform.position = source.transform.position;
            clone.transform.localScale = source.transform.localScale;
            clone.transform.parent = parent;
            map[source] = clone;
            map[source.transform] = clone.transform;
            foreach (Component component in source.Components)
            {
                if (!(component is Transform))
                {
                    var copy = (Component)component.MemberwiseClone();
                    copy.gameObject = clone;
                    clone.Components.Add(copy);
                    map[component] = copy;
                }
            }
            foreach (Transform child in source.transform.Children)
            {
                CloneTree(child.gameObject, clone.transform, map);
            }
            return clone;
        }

        /// <summary>
        /// Takes a game object and its children out of the running scene.
        /// </summary>
        public static void Destroy(Object obj)
        {
            // Unlike Unity, which also destroys single components and defers to the end of the
            // frame, this stub takes only a game object and drops its behaviours from the loop at
            // once.
            var gameObject = (GameObject)obj;
            gameObject.transform.parent = null;
            foreach (Transform child in gameObject.transform.Children.ToArray())
            {
                Destroy(child.gameObject);
            }
            foreach (Component component in gameObject.Components)
            {
                Engine.Remove(component);
            }
        }
    }

    public class GameObject : Object
    {
        internal readonly List<Component> Components = new List<Component>();

        public GameObject(string name)
        {
            this.name = name;
            activeSelf = true;
            transform = new Transform { gameObject = this };
            Components.Add(transform);
        }

        public Transform transform { get; }
        public bool activeSelf { get; private set; }

        public void SetActive(bool value) { activeSelf = value; }

        /// <summary>
        /// Adds the component and wakes it at once, as the engine does for an active object.
        /// </summary>
        public T AddComponent<T>() where T : Component, new()
        {
            var component = new T { gameObject = this };
            Components.Add(component);
            Engine.Wake(component);
            return component;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
    }

    public class Transform : Component
    {
        private Transform _parent;
        internal readonly List<Transform> Children = new List<Transform>();

        /// <summary>
        /// This is a plain stored value: unlike Unity, moving a parent leaves its children where
        /// they are.
        /// </summary>
        public Vector3 position { get; set; }
        public Vector3 localScale { get; set; } = new Vector3(1f, 1f, 1f);

        public Transform parent
        {
            get { return _parent; }
            set
            {
                _parent?.Children.Remove(this);
                _parent = value;
                _parent?.Children.Add(this);
            }
        }
    }
}
