using UnityEngine;

namespace TaldaRio
{
    /// <summary>
    /// Handle on a transform used as an anchor for other content (a scroll region's content rect):
    /// its local position and its children.
    /// </summary>
    public class AnchorTransform : MonoBehaviour
    {
        public Vector2 LocalPosition
        {
            get { return transform.localPosition; }
            set { transform.localPosition = new Vector3(value.x, value.y, transform.localPosition.z); }
        }

        public int ChildCount
        {
            get { return transform.childCount; }
        }
    }
}
