// Stand-in for the Unity engine's player loop and scene: which objects live in the scene, the life
// cycle calls (Awake, Start, Update, LateUpdate, OnDestroy), Invoke, messages by name, Instantiate
// and Destroy, scene loading through the host's builder, and prefabs kept apart from the scene.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// The host's handle on the engine: one call runs one frame, one call empties the scene.
    /// </summary>
    public static class Engine
    {
        /// <summary>The fixed length of a frame, in seconds.</summary>
        public const float frameTime = 0.05f;

        /// <summary>Builds the scene of the given name; the host hands it in.</summary>
        public static Action<string> sceneBuilder;

        /// <summary>Every exception that a script threw, as the engine would have logged it.</summary>
        public static readonly List<string> errors = new List<string>();

        internal static readonly List<GameObject> roots = new List<GameObject>();
        internal static readonly List<Component> components = new List<Component>();
        internal static bool buildingAssets;
        internal static float time;

        static readonly List<Object> sDestroyQueue = new List<Object>();
        static readonly List<Invocation> sInvokes = new List<Invocation>();
        static readonly Dictionary<string, Object> sPrefabs = new Dictionary<string, Object>();
        static readonly Dictionary<string, MethodInfo> sMethods = new Dictionary<string, MethodInfo>();
        static List<MonoBehaviour> sPendingAwake;
        static bool sSuppressWake;
        static string sPendingLevel;

        /// <summary>
        /// Empties the scene and the engine's state, for a new start.
        /// </summary>
        public static void Reset()
        {
            foreach (GameObject root in roots.ToArray())
            {
                MarkDestroyed(root);
            }
            roots.Clear();
            components.Clear();
            sDestroyQueue.Clear();
            sInvokes.Clear();
            sPrefabs.Clear();
            sPendingLevel = null;
            errors.Clear();
            time = 0;
            Application.loadedLevelName = string.Empty;
            UIRoot.list.Clear();
            Input.mousePosition = Vector3.zero;
            Input.touches = new Touch[0];
        }

        /// <summary>
        /// Builds a prefab: its objects stay out of the scene and get no life cycle calls; it is
        /// registered for Resources.Load under the name, when one is given.
        /// </summary>
        public static GameObject Prefab(string name, Func<GameObject> build)
        {
            bool wasBuilding = buildingAssets;
            buildingAssets = true;
            GameObject prefab;
            try
            {
                prefab = build();
            }
            finally
            {
                buildingAssets = wasBuilding;
            }
            if (name != null)
            {
                sPrefabs[name] = prefab;
            }
            return prefab;
        }

        /// <summary>
        /// Runs the build with Awake held back until it returns, as a scene file is read whole
        /// before its objects wake.
        /// </summary>
        public static void Build(Action build)
        {
            if (sPendingAwake != null)
            {
                build();
                return;
            }
            sPendingAwake = new List<MonoBehaviour>();
            List<MonoBehaviour> pending;
            try
            {
                build();
            }
            finally
            {
                pending = sPendingAwake;
                sPendingAwake = null;
            }
            foreach (MonoBehaviour behaviour in pending)
            {
                if (!behaviour.destroyed && behaviour.gameObject.activeInHierarchy)
                {
                    Wake(behaviour);
                }
            }
        }

        /// <summary>
        /// Runs one frame: new components' Start, Update, due Invokes, LateUpdate, the frame's
        /// destroys and a requested scene load.
        /// </summary>
        public static void Frame()
        {
            List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
            foreach (Component component in components)
            {
                MonoBehaviour behaviour = component as MonoBehaviour;
                if (behaviour != null)
                {
                    behaviours.Add(behaviour);
                }
            }

            foreach (MonoBehaviour behaviour in behaviours)
            {
                if (Runs(behaviour) && !behaviour.started)
                {
                    behaviour.started = true;
                    Call(behaviour, "Start");
                }
            }
            foreach (MonoBehaviour behaviour in behaviours)
            {
                if (Runs(behaviour) && behaviour.started)
                {
                    Call(behaviour, "Update");
                }
            }

            RunDueInvokes();

            foreach (MonoBehaviour behaviour in behaviours)
            {
                if (Runs(behaviour) && behaviour.started)
                {
                    Call(behaviour, "LateUpdate");
                }
            }

            ProcessDestroys();

            if (sPendingLevel != null)
            {
                string level = sPendingLevel;
                sPendingLevel = null;
                LoadNow(level);
            }

            // Game time moves by the fixed 0.05 s of frameTime after every frame, whereas on Unity
            // the length of a frame varies from frame to frame.
            time += frameTime;
        }

        /// <summary>
        /// Runs frames for the given number of seconds.
        /// </summary>
        public static void RunFor(float seconds)
        {
            int frames = Mathf.Max(1, Mathf.RoundToInt(seconds / frameTime));
            for (int i = 0; i < frames; i++)
            {
                Frame();
            }
        }

        /// <summary>
        /// Calls the method of that name on every component of the object that has one, whatever
        /// its visibility; returns whether any did. A string argument is converted to the
        /// parameter's type (a number, or an object of that name for GameObject and Transform); an
        /// argument that does not fit is passed as the parameter's default.
        /// </summary>
        public static bool Send(GameObject target, string methodName, object value)
        {
            bool received = false;
            foreach (Component component in target.components.ToArray())
            {
                MethodInfo method = FindMethod(component.GetType(), methodName, true);
                if (method == null)
                {
                    continue;
                }
                received = true;
                ParameterInfo[] parameters = method.GetParameters();
                object[] args = null;
                if (parameters.Length == 1)
                {
                    args = new object[] { ConvertArgument(value, parameters[0].ParameterType) };
                }
                Invoke(component, method, args);
            }
            return received;
        }

        static object ConvertArgument(object value, Type type)
        {
            // Turning a string into a number, or into the active object of that name for a
            // GameObject or Transform parameter, is this stub's own; Unity's SendMessage does no
            // such conversion of its argument.
            string text = value as string;
            if (text != null && type != typeof(string) && type != typeof(object))
            {
                if (type == typeof(GameObject))
                {
                    return GameObject.Find(text);
                }
                if (type == typeof(Transform))
                {
                    GameObject found = GameObject.Find(text);
                    return found == null ? null : found.transform;
                }
                return Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
            }
            if (value == null || !type.IsInstanceOfType(value))
            {
                return type.IsValueType ? Activator.CreateInstance(type) : null;
            }
            return value;
        }

        internal static void Register(GameObject gameObject)
        {
            if (!gameObject.isAsset)
            {
                roots.Add(gameObject);
            }
        }

        internal static void Added(Component component)
        {
            if (component.gameObject.isAsset)
            {
                return;
            }
            components.Add(component);
            MonoBehaviour behaviour = component as MonoBehaviour;
            if (behaviour != null && component.gameObject.activeInHierarchy)
            {
                Wake(behaviour);
            }
        }

        internal static void WakeTree(GameObject gameObject)
        {
            if (sSuppressWake || gameObject.isAsset || !gameObject.activeInHierarchy)
            {
                return;
            }
            foreach (Component component in gameObject.components.ToArray())
            {
                MonoBehaviour behaviour = component as MonoBehaviour;
                if (behaviour != null && !behaviour.awoken)
                {
                    Wake(behaviour);
                }
            }
            foreach (Transform child in gameObject.transform.children.ToArray())
            {
                WakeTree(child.gameObject);
            }
        }

        static void Wake(MonoBehaviour behaviour)
        {
            if (behaviour.awoken || behaviour.destroyed)
            {
                return;
            }
            if (sPendingAwake != null)
            {
                if (!sPendingAwake.Contains(behaviour))
                {
                    sPendingAwake.Add(behaviour);
                }
                return;
            }
            behaviour.awoken = true;
            Call(behaviour, "Awake");
        }

        static bool Runs(MonoBehaviour behaviour)
        {
            return !behaviour.destroyed && behaviour.awoken && behaviour.enabled && behaviour.gameObject.activeInHierarchy;
        }

        static void Call(MonoBehaviour behaviour, string methodName)
        {
            MethodInfo method = FindMethod(behaviour.GetType(), methodName, false);
            if (method != null)
            {
                Invoke(behaviour, method);
            }
        }

        static void Invoke(object target, MethodInfo method, object[] args = null)
        {
            try
            {
                method.Invoke(target, args);
            }
            catch (TargetInvocationException e)
            {
                Exception inner = e.InnerException ?? e;
                string message = inner.GetType().Name + " in " + method.DeclaringType.Name + "." + method.Name + ": " + inner.Message;
                string trace = inner.StackTrace ?? string.Empty;
                errors.Add(message + "\n" + trace);
                Console.WriteLine(message + " " + trace.Split('\n')[0].Trim());
            }
        }

        static MethodInfo FindMethod(Type type, string methodName, bool allowArgument)
        {
            string key = type.FullName + "." + methodName + (allowArgument ? "/1" : "/0");
            MethodInfo found;
            if (sMethods.TryGetValue(key, out found))
            {
                return found;
            }
            for (Type t = type; t != null && t != typeof(Component); t = t.BaseType)
            {
                foreach (MethodInfo method in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    int count = method.GetParameters().Length;
                    if (method.Name == methodName && (count == 0 || (allowArgument && count == 1)))
                    {
                        found = method;
                        break;
                    }
                }
                if (found != null)
                {
                    break;
                }
            }
            sMethods[key] = found;
            return found;
        }

        /// <summary>A method of a script to call at a time.</summary>
        class Invocation
        {
            public MonoBehaviour target;
            public string methodName;
            public float time;
        }

        internal static void AddInvoke(MonoBehaviour behaviour, string methodName, float seconds)
        {
            Invocation invocation = new Invocation();
            invocation.target = behaviour;
            invocation.methodName = methodName;
            invocation.time = time + seconds;
            sInvokes.Add(invocation);
        }

        static void RunDueInvokes()
        {
            List<Invocation> due = sInvokes.FindAll(invocation => invocation.time <= time + 0.0001f);
            sInvokes.RemoveAll(due.Contains);
            foreach (Invocation invocation in due)
            {
                if (!invocation.target.destroyed)
                {
                    // A name that the script has no parameterless method for is skipped here
                    // without a word, whereas Unity logs an error when an invoked method cannot be
                    // called.
                    Call(invocation.target, invocation.methodName);
                }
            }
        }

        internal static void Destroy(Object target)
        {
            if ((object)target == null || target.destroyed || target.pendingDestroy)
            {
                return;
            }
            target.pendingDestroy = true;
            sDestroyQueue.Add(target);
        }

        static void ProcessDestroys()
        {
            while (sDestroyQueue.Count > 0)
            {
                Object target = sDestroyQueue[0];
                sDestroyQueue.RemoveAt(0);
                GameObject gameObject = target as GameObject;
                if (gameObject != null)
                {
                    DestroyNow(gameObject);
                }
                else
                {
                    Component component = (Component)target;
                    if (!component.destroyed)
                    {
                        CallOnDestroy(component);
                        component.destroyed = true;
                        component.gameObject.components.Remove(component);
                        components.Remove(component);
                    }
                }
            }
        }

        static void DestroyNow(GameObject gameObject)
        {
            if (gameObject.destroyed)
            {
                return;
            }
            foreach (Component component in gameObject.components.ToArray())
            {
                CallOnDestroy(component);
            }
            foreach (Transform child in gameObject.transform.children.ToArray())
            {
                DestroyNow(child.gameObject);
            }
            Transform parent = gameObject.transform.parent;
            if (parent != null)
            {
                parent.children.Remove(gameObject.transform);
            }
            roots.Remove(gameObject);
            MarkDestroyed(gameObject);
        }

        static void CallOnDestroy(Component component)
        {
            MonoBehaviour behaviour = component as MonoBehaviour;
            if (behaviour != null && behaviour.awoken && !behaviour.destroyed)
            {
                Call(behaviour, "OnDestroy");
            }
        }

        static void MarkDestroyed(GameObject gameObject)
        {
            gameObject.destroyed = true;
            foreach (Component component in gameObject.components)
            {
                component.destroyed = true;
                components.Remove(component);
            }
            foreach (Transform child in gameObject.transform.children)
            {
                MarkDestroyed(child.gameObject);
            }
        }

        internal static void RequestLoad(string level)
        {
            sPendingLevel = level;
        }

        static void LoadNow(string level)
        {
            foreach (GameObject root in roots.ToArray())
            {
                if (!root.keepOnLoad)
                {
                    Destroy(root);
                }
            }
            ProcessDestroys();
            Application.loadedLevelName = level;
            if (sceneBuilder != null)
            {
                Build(delegate { sceneBuilder(level); });
            }
        }

        internal static Object LoadPrefab(string name)
        {
            Object prefab;
            sPrefabs.TryGetValue(name, out prefab);
            return prefab;
        }

        /// <summary>
        /// Copies a GameObject's subtree. Fields are copied as Unity serializes them (the public
        /// ones of the game's scripts, all of the engine's own); references into the copied
        /// subtree point at the copies.
        /// </summary>
        internal static GameObject Clone(GameObject original)
        {
            Dictionary<Object, Object> map = new Dictionary<Object, Object>();
            List<Component> sources = new List<Component>();
            GameObject root;
            sSuppressWake = true;
            try
            {
                root = CloneTree(original, null, map, sources);
            }
            finally
            {
                sSuppressWake = false;
            }
            root.name = original.name + "(Clone)";
            root.transform.localPosition = original.transform.position;

            foreach (Component source in sources)
            {
                CopyFields(source, (Component)map[source], map);
            }
            foreach (Component source in sources)
            {
                Component copy = (Component)map[source];
                if (!copy.gameObject.isAsset)
                {
                    components.Add(copy);
                }
            }
            WakeTree(root);
            return root;
        }

        static GameObject CloneTree(GameObject source, Transform parent, Dictionary<Object, Object> map, List<Component> sources)
        {
            GameObject copy = new GameObject(source.name);
            copy.tag = source.tag;
            copy.layer = source.layer;
            copy.activeSelfField = source.activeSelf;
            if (parent != null)
            {
                copy.transform.parent = parent;
            }
            copy.transform.localPosition = source.transform.localPosition;
            copy.transform.localScale = source.transform.localScale;
            map[source] = copy;
            map[source.transform] = copy.transform;

            foreach (Component component in source.components)
            {
                if (component is Transform)
                {
                    continue;
                }
                Component created = (Component)Activator.CreateInstance(component.GetType(), true);
                created.Attach(copy);
                copy.components.Add(created);
                map[component] = created;
                sources.Add(component);
            }
            foreach (Transform child in source.transform.children)
            {
                CloneTree(child.gameObject, copy.transform, map, sources);
            }
            return copy;
        }

        static void CopyFields(Component source, Component copy, Dictionary<Object, Object> map)
        {
            for (Type t = source.GetType(); t != null && t != typeof(Component); t = t.BaseType)
            {
                if (t == typeof(MonoBehaviour))
                {
                    continue;
                }
                bool engineType = t.Assembly == typeof(Engine).Assembly;
                foreach (FieldInfo field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    // Non-public fields of the game's scripts are skipped even when marked
                    // [SerializeField], so the copy keeps their defaults, whereas Unity's
                    // Instantiate carries such fields over.
                    if ((!engineType && !field.IsPublic) || typeof(Delegate).IsAssignableFrom(field.FieldType))
                    {
                        continue;
                    }
                    field.SetValue(copy, Remap(field.GetValue(source), map));
                }
            }
        }

        static object Remap(object value, Dictionary<Object, Object> map)
        {
            Object engineObject = value as Object;
            if ((object)engineObject != null)
            {
                Object mapped;
                return map.TryGetValue(engineObject, out mapped) ? mapped : engineObject;
            }
            Array array = value as Array;
            if (array != null && typeof(Object).IsAssignableFrom(array.GetType().GetElementType()))
            {
                Array copy = Array.CreateInstance(array.GetType().GetElementType(), array.Length);
                for (int i = 0; i < array.Length; i++)
                {
                    copy.SetValue(Remap(array.GetValue(i), map), i);
                }
                return copy;
            }
            // Lists, and arrays whose elements are not engine objects, come back as the same
            // instance, so the copy shares them with the original, whereas Unity's serializer
            // gives the copy its own.
            return value;
        }
    }
}
