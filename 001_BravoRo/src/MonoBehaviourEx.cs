using UnityEngine;

/// <summary>
/// Base of the game's own behaviours.
/// </summary>
public class MonoBehaviourEx : MonoBehaviour
{
}
