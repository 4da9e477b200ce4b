// Stand-in for EasyTouch 3.x (Hedgehog Team): Gesture, the data EasyTouch passes with each of its events.
using UnityEngine;

public enum SwipeType
{
    None,
    Left,
    Right,
    Up,
    Down,
    Other
}

public class Gesture
{
    public int fingerIndex;
    public int touchCount;
    public Vector2 startPosition;
    public Vector2 position;
    public Vector2 deltaPosition;
    public float actionTime;
    public float deltaTime;
    public SwipeType swipe;
    public float swipeLength;
    public Vector2 swipeVector;
    public GameObject pickObject;

    /// <summary>
    /// The touch position in world space through the main camera, at depth z from the camera
    /// (or, with worldZ, at world depth z).
    /// </summary>
    public Vector3 GetTouchToWorldPoint(float z, bool worldZ = false)
    {
        Camera camera = Camera.main;
        if (worldZ)
        {
            z = z - camera.transform.position.z;
        }
        return camera.ScreenToWorldPoint(new Vector3(position.x, position.y, z));
    }
}
