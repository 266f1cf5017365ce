// Stand-in for the Unity engine's Component, Behaviour and MonoBehaviour: the owner object, the
// GetComponent family, enabled, and Invoke.
namespace UnityEngine
{
    public class Component : Object
    {
        GameObject mGameObject;

        internal void Attach(GameObject owner)
        {
            mGameObject = owner;
        }

        public GameObject gameObject
        {
            get { return mGameObject; }
        }

        public Transform transform
        {
            get { return mGameObject.transform; }
        }

        public override string name
        {
            get { return mGameObject.name; }
            set { mGameObject.name = value; }
        }

        public string tag
        {
            get { return mGameObject.tag; }
            set { mGameObject.tag = value; }
        }

        public Collider collider
        {
            get { return GetComponent<Collider>(); }
        }

        public bool CompareTag(string value)
        {
            return mGameObject.CompareTag(value);
        }

        public T GetComponent<T>() where T : Component
        {
            return mGameObject.GetComponent<T>();
        }

        public T[] GetComponents<T>() where T : Component
        {
            return mGameObject.GetComponents<T>();
        }

        public T GetComponentInChildren<T>() where T : Component
        {
            return mGameObject.GetComponentInChildren<T>();
        }

        public T[] GetComponentsInChildren<T>() where T : Component
        {
            return mGameObject.GetComponentsInChildren<T>();
        }

        public void SendMessage(string methodName, object value = null)
        {
            mGameObject.SendMessage(methodName, value);
        }
    }

    public class Behaviour : Component
    {
        public bool enabled = true;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken;
        internal bool started;

        /// <summary>
        /// Calls the method of that name on this script after the given seconds.
        /// </summary>
        public void Invoke(string methodName, float seconds)
        {
            Engine.AddInvoke(this, methodName, seconds);
        }
    }
}
