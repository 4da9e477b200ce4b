// Stand-in for the Unity engine: Camera's orthographic projection between screen pixels (Screen.width x Screen.height) and world space.
namespace UnityEngine
{
    public sealed partial class Camera
    {
        [SerializeField]
        internal float m_orthographicSize = 5f;

        /// <summary>Half the visible height in world units; the width follows the screen's aspect.</summary>
        public float orthographicSize
        {
            get { return m_orthographicSize; }
            set { m_orthographicSize = value; }
        }

        /// <summary>
        /// A screen point (pixels from the bottom left; z is the depth from the camera) in world space:
        /// the screen centre is the camera's position, turned with the camera.
        /// </summary>
        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            float halfHeight = m_orthographicSize;
            float halfWidth = halfHeight * Screen.width / Screen.height;
            Vector3 local = new Vector3((position.x / Screen.width * 2f - 1f) * halfWidth, (position.y / Screen.height * 2f - 1f) * halfHeight, position.z);
            return transform.position + transform.rotation * local;
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            float halfHeight = m_orthographicSize;
            float halfWidth = halfHeight * Screen.width / Screen.height;
            Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            return new Vector3((local.x / halfWidth + 1f) * 0.5f * Screen.width, (local.y / halfHeight + 1f) * 0.5f * Screen.height, local.z);
        }
    }
}
