// Stand-in for the Unity engine's Object: a name, Instantiate, Destroy at the end of the frame,
// DontDestroyOnLoad, and a destroyed object comparing equal to null.
namespace UnityEngine
{
    public class Object
    {
        string mName;
        internal bool destroyed;
        internal bool pendingDestroy;

        public virtual string name
        {
            get { return mName; }
            set { mName = value; }
        }

        public static Object Instantiate(Object original)
        {
            GameObject gameObject = original as GameObject;
            if ((object)gameObject != null)
            {
                return Engine.Clone(gameObject);
            }
            Component component = (Component)original;
            GameObject copy = Engine.Clone(component.gameObject);
            int index = component.gameObject.components.IndexOf(component);
            return copy.components[index];
        }

        public static void Destroy(Object target)
        {
            Engine.Destroy(target);
        }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject gameObject = target as GameObject;
            if ((object)gameObject == null)
            {
                gameObject = ((Component)target).gameObject;
            }
            gameObject.keepOnLoad = true;
        }

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = (object)a == null || a.destroyed;
            bool bNull = (object)b == null || b.destroyed;
            if (aNull || bNull)
            {
                return aNull == bNull;
            }
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b)
        {
            return !(a == b);
        }

        public static implicit operator bool(Object exists)
        {
            return exists != null;
        }

        /// <summary>
        /// Plain reference equality in this stub; Unity's Equals compares the way == does, so there
        /// a destroyed object also equals null.
        /// </summary>
        public override bool Equals(object other)
        {
            return ReferenceEquals(this, other);
        }

        public override int GetHashCode()
        {
            return System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(this);
        }

        public override string ToString()
        {
            return name + " (" + GetType().Name + ")";
        }
    }
}
