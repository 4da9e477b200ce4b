// Stand-in for the Unity engine: the rest of AudioSource's playback (clip, volume, state); nothing
// is heard.
namespace UnityEngine
{
    public sealed partial class AudioSource
    {
        public AudioClip clip { get; set; }

        public float volume { get; set; } = 1f;

        public bool isPlaying
        {
            get { return m_playing; }
        }

        public void UnPause()
        {
            m_playing = true;
        }

        public void Stop()
        {
            m_playing = false;
        }
    }
}
