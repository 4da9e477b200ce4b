using UnityEngine;

/// <summary>
/// A sound in the scene: an audio clip played through the object's AudioSource, whose volume can be
/// set at once or faded to.
/// </summary>
public class PlayableSoundObject : MonoBehaviour
{
	public AudioClip m_audioClip;

	/// <summary>
	/// Volume change per second while fading.
	/// </summary>
	public float m_fadeSpeed = 1f;

	private AudioSource m_audioSource;
	private float m_volume = 1f;
	private float m_targetVolume = 1f;
	private bool m_stopWhenFaded = false;

	private AudioSource Source
	{
		get
		{
			if (m_audioSource == null)
			{
				m_audioSource = GetComponent<AudioSource>();
				if (m_audioSource == null)
				{
					m_audioSource = gameObject.AddComponent<AudioSource>();
				}
			}
			return m_audioSource;
		}
	}

	public bool IsPlaying
	{
		get { return Source.isPlaying; }
	}

	public void PlaySound()
	{
		m_stopWhenFaded = false;
		Source.clip = m_audioClip;
		Source.volume = m_volume;
		Source.Play();
	}

	/// <summary>
	/// Sets the volume at once, or fades to it.
	/// </summary>
	public void SetVolume(float volume, bool fade)
	{
		m_targetVolume = volume;
		if (!fade)
		{
			m_volume = volume;
			Source.volume = volume;
		}
	}

	/// <summary>
	/// Fades the sound out and stops it.
	/// </summary>
	public void ForceFadeOut()
	{
		m_targetVolume = 0f;
		m_stopWhenFaded = true;
	}

	public void PauseSound()
	{
		Source.Pause();
	}

	public void ResumeSound()
	{
		Source.UnPause();
	}

	private void Update()
	{
		if (m_volume != m_targetVolume)
		{
			// Fades run on real time, so they go on while the game is paused.
			m_volume = Mathf.MoveTowards(m_volume, m_targetVolume, m_fadeSpeed * Time.unscaledDeltaTime);
			Source.volume = m_volume;
		}

		if (m_stopWhenFaded && m_volume <= 0f)
		{
			m_stopWhenFaded = false;
			Source.Stop();
		}
	}
}
