using UnityEngine;

/// <summary>
/// Builds the pitch of a match. The pitch type (set on the TeamManager) chooses its look.
/// </summary>
public class PitchBuilder : MonoBehaviour
{
	public enum EPitchType
	{
	}
}
