// Stand-in for the Unity engine: Debug line drawing (scene view only, so nothing is drawn).
namespace UnityEngine
{
    public static partial class Debug
    {
        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration = 0.0f)
        {
        }
    }
}
