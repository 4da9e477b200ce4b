/*
 * Holds the scene's master volume and says whether a sound is playing, through a static instance
 * that the latest Awake sets and OnDestroy clears.
 */
using UnityEngine;

/// <summary>
/// Scene-wide sound settings: the master volume the sounds are played at.
/// </summary>
public class SoundManager : MonoBehaviour
{
	private static SoundManager s_instance = null;

	public static SoundManager Instance
	{
		get
		{
			if (s_instance == null)
			{
				throw new UnityException("SoundManager: Missing instance!");
			}
			return s_instance;
		}
	}

	public float m_masterVolume = 1f;

	public float MasterVolume
	{
		get { return m_masterVolume; }
	}

	private void Awake()
	{
		s_instance = this;
	}

	private void OnDestroy()
	{
		// An older manager that a later Awake replaced must not clear its successor from the slot.
		if (s_instance == this)
		{
			s_instance = null;
		}
	}

	public bool IsPlaying(PlayableSoundObject sound)
	{
		return sound != null && sound.IsPlaying;
	}
}
