// Stand-in for the Unity engine's GameObject: components, activity, tags, messages by name and the
// scene-wide Find.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum SendMessageOptions
    {
        RequireReceiver,
        DontRequireReceiver
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool activeSelfField = true;
        internal bool isAsset;
        internal bool keepOnLoad;
        readonly Transform mTransform;

        public string tag = "Untagged";
        public int layer;

        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string name)
        {
            this.name = name;
            isAsset = Engine.buildingAssets;
            mTransform = new Transform();
            mTransform.Attach(this);
            components.Add(mTransform);
            Engine.Register(this);
        }

        public Transform transform
        {
            get { return mTransform; }
        }

        public GameObject gameObject
        {
            get { return this; }
        }

        public bool activeSelf
        {
            get { return activeSelfField; }
        }

        public bool activeInHierarchy
        {
            get
            {
                Transform parent = mTransform.parent;
                return activeSelfField && ((object)parent == null || parent.gameObject.activeInHierarchy);
            }
        }

        public void SetActive(bool value)
        {
            if (activeSelfField == value)
            {
                return;
            }
            activeSelfField = value;
            // SetActive itself calls no OnEnable or OnDisable; turning an object on only wakes its
            // behaviours that have not yet run Awake, whereas Unity also calls OnEnable and
            // OnDisable as activity changes.
            if (value)
            {
                Engine.WakeTree(this);
            }
        }

        public T AddComponent<T>() where T : Component, new()
        {
            T component = new T();
            component.Attach(this);
            components.Add(component);
            Engine.Added(component);
            return component;
        }

        public T GetComponent<T>() where T : Component
        {
            foreach (Component component in components)
            {
                T found = component as T;
                if ((object)found != null && !found.destroyed)
                {
                    return found;
                }
            }
            return null;
        }

        public T[] GetComponents<T>() where T : Component
        {
            List<T> found = new List<T>();
            foreach (Component component in components)
            {
                T typed = component as T;
                if ((object)typed != null && !typed.destroyed)
                {
                    found.Add(typed);
                }
            }
            return found.ToArray();
        }

        public T GetComponentInChildren<T>() where T : Component
        {
            T[] found = GetComponentsInChildren<T>();
            return found.Length > 0 ? found[0] : null;
        }

        public T[] GetComponentsInChildren<T>() where T : Component
        {
            List<T> found = new List<T>();
            Collect(this, found);
            return found.ToArray();
        }

        static void Collect<T>(GameObject gameObject, List<T> found) where T : Component
        {
            if (!gameObject.activeInHierarchy)
            {
                return;
            }
            found.AddRange(gameObject.GetComponents<T>());
            foreach (Transform child in gameObject.transform.children)
            {
                Collect(child.gameObject, found);
            }
        }

        public bool CompareTag(string value)
        {
            return tag == value;
        }

        /// <summary>
        /// As on the engine, a message that no component receives is an error.
        /// </summary>
        public void SendMessage(string methodName, object value = null)
        {
            if (!Engine.Send(this, methodName, value))
            {
                Debug.LogError("SendMessage " + methodName + " has no receiver!");
            }
        }

        public void SendMessage(string methodName, SendMessageOptions options)
        {
            if (options == SendMessageOptions.RequireReceiver)
            {
                SendMessage(methodName);
            }
            else
            {
                Engine.Send(this, methodName, null);
            }
        }

        /// <summary>
        /// The first active object in the scene with that name.
        /// </summary>
        public static GameObject Find(string name)
        {
            // Only an exact name match is found; Unity's GameObject.Find also takes a path with
            // '/' separators, such as a parent's name then a child's, which never matches here.
            return Search(delegate(GameObject g) { return g.name == name; });
        }

        public static GameObject FindGameObjectWithTag(string tag)
        {
            // A tag that is not defined simply finds nothing and gives null in this stub, unlike
            // Unity, which throws a UnityException for it.
            return Search(delegate(GameObject g) { return g.tag == tag; });
        }

        static GameObject Search(System.Predicate<GameObject> match)
        {
            foreach (GameObject root in Engine.roots.ToArray())
            {
                GameObject found = Search(root, match);
                if ((object)found != null)
                {
                    return found;
                }
            }
            return null;
        }

        static GameObject Search(GameObject gameObject, System.Predicate<GameObject> match)
        {
            if (!gameObject.activeSelf || gameObject.destroyed)
            {
                return null;
            }
            if (match(gameObject))
            {
                return gameObject;
            }
            foreach (Transform child in gameObject.transform.children)
            {
                GameObject found = Search(child.gameObject, match);
                if ((object)found != null)
                {
                    return found;
                }
            }
            return null;
        }
    }
}
