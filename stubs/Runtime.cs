// Stand-ins for the Unity engine's runtime services: Debug, Application, Time, Screen, Input,
// Physics, LayerMask, PlayerPrefs (kept in a file) and Resources.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public static class Debug
    {
        public static void Log(object message)
        {
            Console.WriteLine(message);
        }

        public static void LogError(object message)
        {
            Console.WriteLine("Error: " + message);
        }
    }

    public enum RuntimePlatform
    {
        OSXEditor,
        OSXPlayer,
        WindowsPlayer,
        OSXWebPlayer,
        WindowsEditor,
        IPhonePlayer,
        Android,
        LinuxPlayer
    }

    public static class Application
    {
        public static string loadedLevelName { get; internal set; } = string.Empty;

        public static RuntimePlatform platform
        {
            get { return RuntimePlatform.LinuxPlayer; }
        }

        /// <summary>
        /// At the end of the frame, destroys every root not kept by DontDestroyOnLoad and has the
        /// host build the scene of that name.
        /// </summary>
        public static void LoadLevel(string name)
        {
            Engine.RequestLoad(name);
        }

        public static void OpenURL(string url)
        {
            Console.WriteLine("OpenURL: " + url);
        }
    }

    public static class Time
    {
        public static float deltaTime
        {
            get { return Engine.frameTime; }
        }

    }

    public static class Screen
    {
        public static int width
        {
            get { return 1024; }
        }

        public static int height
        {
            get { return 768; }
        }
    }

    public enum TouchPhase
    {
        Began,
        Moved,
        Stationary,
        Ended,
        Canceled
    }

    public struct Touch
    {
        public Vector2 position;
        public int fingerId;
        public TouchPhase phase;
    }

    /// <summary>
    /// The pointer and touches, as the host sets them.
    /// </summary>
    public static class Input
    {
        public static Vector3 mousePosition { get; set; }
        public static Touch[] touches { get; set; } = new Touch[0];
    }

    public static class LayerMask
    {
        public static int NameToLayer(string layerName)
        {
            switch (layerName)
            {
                case "Default": return 0;
                case "UI": return 5;
                case "Starfield": return 8;
                default: return -1;
            }
        }
    }

    public static class Physics
    {
        /// <summary>
        /// True where an enabled BoxCollider on a layer of the mask holds the origin's x and y.
        /// </summary>
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hit, float distance, int layerMask)
        {
            hit = new RaycastHit();
            foreach (Component component in Engine.components.ToArray())
            {
                BoxCollider box = component as BoxCollider;
                if ((object)box == null || !box.enabled || !box.gameObject.activeInHierarchy || ((1 << box.gameObject.layer) & layerMask) == 0)
                {
                    continue;
                }
                Bounds bounds = box.bounds;
                if (origin.x >= bounds.min.x && origin.x <= bounds.max.x && origin.y >= bounds.min.y && origin.y <= bounds.max.y)
                {
                    hit.collider = box;
                    return true;
                }
            }
            return false;
        }
    }

    /// <summary>
    /// Kept in PlayerPrefs.txt in the working folder: read back at first use, written on Save.
    /// </summary>
    public static class PlayerPrefs
    {
        const string mFile = "PlayerPrefs.txt";
        static Dictionary<string, string> sValues;

        static Dictionary<string, string> values
        {
            get
            {
                if (sValues == null)
                {
                    sValues = new Dictionary<string, string>();
                    if (File.Exists(mFile))
                    {
                        foreach (string line in File.ReadAllLines(mFile))
                        {
                            int tab = line.IndexOf('\t');
                            if (tab > 0)
                            {
                                sValues[line.Substring(0, tab)] = line.Substring(tab + 1);
                            }
                        }
                    }
                }
                return sValues;
            }
        }

        public static bool HasKey(string key)
        {
            return values.ContainsKey(key);
        }

        public static int GetInt(string key, int defaultValue = 0)
        {
            string value;
            int result;
            return values.TryGetValue(key, out value) && int.TryParse(value, out result) ? result : defaultValue;
        }

        public static void SetInt(string key, int value)
        {
            values[key] = value.ToString();
        }

        public static void Save()
        {
            List<string> lines = new List<string>();
            foreach (KeyValuePair<string, string> pair in values)
            {
                lines.Add(pair.Key + "\t" + pair.Value);
            }
            File.WriteAllLines(mFile, lines);
        }

        public static void DeleteAll()
        {
            sValues = new Dictionary<string, string>();
        }
    }

    public static class Resources
    {
        /// <summary>
        /// A prefab that the host registered under that name, else a TextAsset from the
        /// Resources folder beside the program, else null.
        /// </summary>
        public static Object Load(string path)
        {
            Object prefab = Engine.LoadPrefab(path);
            if ((object)prefab != null)
            {
                return prefab;
            }
            string file = Path.Combine(AppContext.BaseDirectory, "Resources", path + ".txt");
            return File.Exists(file) ? new TextAsset(Path.GetFileName(path), File.ReadAllText(file)) : null;
        }
    }
}
