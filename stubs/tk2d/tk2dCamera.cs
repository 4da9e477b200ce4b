// Stand-in for 2D Toolkit (tk2d): tk2dCamera, an orthographic camera of native resolution / zoom world units.
using UnityEngine;

[RequireComponent(typeof(Camera))]
public class tk2dCamera : MonoBehaviour
{
    // The stand-in's native resolution is the screen's, so at zoom 1 one world unit is one pixel.
    public int nativeResolutionWidth = Screen.width;
    public int nativeResolutionHeight = Screen.height;

    [SerializeField]
    private float m_zoomFactor = 1f;

    public float ZoomFactor
    {
        get { return m_zoomFactor; }
        set { m_zoomFactor = Mathf.Max(0.01f, value); }
    }

    /// <summary>
    /// The visible area in world units, relative to the camera: the native height over the zoom,
    /// widened to the screen's aspect.
    /// </summary>
    public Rect ScreenExtents
    {
        get
        {
            float height = nativeResolutionHeight / m_zoomFactor;
            float width = height * Screen.width / Screen.height;
            return new Rect(-width * 0.5f, -height * 0.5f, width, height);
        }
    }

    private void Awake()
    {
        UpdateCameraMatrix();
    }

    public void UpdateCameraMatrix()
    {
        Camera camera = GetComponent<Camera>();
        if (camera != null)
        {
            camera.orthographicSize = ScreenExtents.height * 0.5f;
        }
    }
}
