// Stand-in for the Unity engine: a BoxCollider added at run time fits the local bounds of the object's sprite mesh (tk2d).
namespace UnityEngine
{
    public partial class BoxCollider
    {
        internal void FitToRenderer()
        {
            global::tk2dBaseSprite sprite = GetComponent<global::tk2dBaseSprite>();
            if (sprite != null)
            {
                Bounds bounds = sprite.GetBounds();
                m_center = bounds.center;
                m_size = bounds.size;
            }
        }
    }
}
