// Stand-in for the Unity engine: namespaces that the code imports but whose types it does not use.
namespace UnityEngine.SceneManagement
{
    public partial class SceneManager
    {
    }
}

namespace UnityEngine.Events
{
    public partial class UnityEvent
    {
    }
}

namespace UnityEngine.Serialization
{
    [System.AttributeUsage(System.AttributeTargets.Field)]
    public partial class FormerlySerializedAsAttribute : System.Attribute
    {
    }
}
