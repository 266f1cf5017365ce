// Stand-in for the Unity engine's Transform: the parent and children, and positions that compose
// by translation alone.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component
    {
        internal readonly List<Transform> children = new List<Transform>();
        Transform mParent;
        Vector3 mLocalPosition;

        /// <summary>
        /// Only a stored field in this stub: position never reads it, while Unity scales and
        /// rotates child positions by their parents.
        /// </summary>
        public Vector3 localScale = Vector3.one;

        public Transform parent
        {
            get { return mParent; }
            set
            {
                Vector3 world = position;
                if ((object)mParent != null)
                {
                    mParent.children.Remove(this);
                }
                else
                {
                    Engine.roots.Remove(gameObject);
                }
                mParent = value;
                if ((object)value != null)
                {
                    value.children.Add(this);
                }
                else if (!gameObject.isAsset)
                {
                    Engine.roots.Add(gameObject);
                }
                position = world;
                Engine.WakeTree(gameObject);
            }
        }

        public Vector3 localPosition
        {
            get { return mLocalPosition; }
            set { mLocalPosition = value; }
        }

        public Vector3 position
        {
            get { return (object)mParent == null ? mLocalPosition : mParent.position + mLocalPosition; }
            set { mLocalPosition = (object)mParent == null ? value : value - mParent.position; }
        }

        public int childCount
        {
            get { return children.Count; }
        }

        public Transform GetChild(int index)
        {
            return children[index];
        }

        /// <summary>
        /// The first direct child with that name, or null.
        /// </summary>
        public Transform FindChild(string childName)
        {
            // Matches direct children by exact name only; Unity's lookup also follows
            // slash-separated paths.
            foreach (Transform child in children)
            {
                if (child.name == childName)
                {
                    return child;
                }
            }
            return null;
        }
    }
}
