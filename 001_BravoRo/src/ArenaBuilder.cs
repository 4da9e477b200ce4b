using UnityEngine;

/// <summary>
/// Builds the arena (stands and surroundings) around the pitch shown in the intro menu.
/// </summary>
public class ArenaBuilder : MonoBehaviour
{
}
