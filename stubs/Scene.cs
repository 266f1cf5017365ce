// Stand-ins for the Unity engine's scene components and assets: Camera, Collider, BoxCollider,
// SpriteRenderer, Sprite, AudioClip, AudioSource (printing what would sound) and TextAsset.
using System;

namespace UnityEngine
{
    /// <summary>
    /// An orthographic camera centred on its position; the screen is Screen.width by
    /// Screen.height pixels and orthographicSize is half the view's height in world units.
    /// </summary>
    public class Camera : Behaviour
    {
        public float orthographicSize = 5;

        /// <summary>The active camera tagged "MainCamera".</summary>
        public static Camera main
        {
            get
            {
                foreach (Component component in Engine.components)
                {
                    Camera camera = component as Camera;
                    if ((object)camera != null && camera.enabled && camera.gameObject.activeInHierarchy && camera.CompareTag("MainCamera"))
                    {
                        return camera;
                    }
                }
                return null;
            }
        }

        float unitsPerPixel
        {
            get { return 2 * orthographicSize / Screen.height; }
        }

        public Vector3 ScreenToWorldPoint(Vector3 point)
        {
            Vector3 centre = transform.position;
            return new Vector3(centre.x + (point.x - Screen.width / 2f) * unitsPerPixel,
                               centre.y + (point.y - Screen.height / 2f) * unitsPerPixel,
                               centre.z + point.z);
        }

        public Vector3 WorldToScreenPoint(Vector3 point)
        {
            Vector3 centre = transform.position;
            return new Vector3((point.x - centre.x) / unitsPerPixel + Screen.width / 2f,
                               (point.y - centre.y) / unitsPerPixel + Screen.height / 2f,
                               point.z - centre.z);
        }

        public Ray ScreenPointToRay(Vector3 point)
        {
            return new Ray(ScreenToWorldPoint(new Vector3(point.x, point.y, 0)), new Vector3(0, 0, 1));
        }
    }

    public class Collider : Component
    {
        public bool enabled = true;

        public virtual Bounds bounds
        {
            get { return new Bounds(transform.position, Vector3.zero); }
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size;

        public override Bounds bounds
        {
            get { return new Bounds(transform.position + center, size); }
        }
    }

    public class SpriteRenderer : Component
    {
        public Sprite sprite;
        public Color color = Color.white;
        public int sortingOrder;
        public string sortingLayerName = "Default";

        /// <summary>The sprite's box at the renderer's position.</summary>
        public Bounds bounds
        {
            get { return new Bounds(transform.position, (object)sprite == null ? Vector3.zero : sprite.size); }
        }
    }

    /// <summary>A blank placeholder picture with a name, one tile in size.</summary>
    public class Sprite : Object
    {
        internal readonly Vector3 size = new Vector3(64, 64, 0);

        public Sprite(string name)
        {
            this.name = name;
        }
    }

    /// <summary>A blank placeholder sound with a name.</summary>
    public class AudioClip : Object
    {
        public AudioClip(string name)
        {
            this.name = name;
        }
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1;

        public void Play()
        {
            Console.WriteLine("[sound] plays " + ((object)clip == null ? "nothing" : clip.name) + " (volume " + volume + ")");
        }

        public void PlayOneShot(AudioClip sound, float volumeScale)
        {
            Console.WriteLine("[sound] effect " + sound.name + " (volume " + volume * volumeScale + ")");
        }
    }

    public class TextAsset : Object
    {
        readonly string mText;

        public TextAsset(string name, string text)
        {
            this.name = name;
            mText = text;
        }

        public string text
        {
            get { return mText; }
        }
    }
}
