// Stand-in for 2D Toolkit (tk2d): tk2dSpriteAnimator, tk2dSpriteAnimation and its clips, played on the frame clock.
using System;
using UnityEngine;

[Serializable]
public class tk2dSpriteAnimationFrame
{
    public tk2dSpriteCollectionData spriteCollection;
    public int spriteId;
}

[Serializable]
public class tk2dSpriteAnimationClip
{
    /// <summary>
    /// Only Loop and Once exist in this stub; tk2d's own WrapMode also has modes such as PingPong
    /// and Single, which this Update never plays.
    /// </summary>
    public enum WrapMode
    {
        Loop = 0,
        Once = 2
    }

    public string name = string.Empty;
    public tk2dSpriteAnimationFrame[] frames = new tk2dSpriteAnimationFrame[0];
    public float fps = 30f;
    public WrapMode wrapMode = WrapMode.Loop;
}

public class tk2dSpriteAnimation : MonoBehaviour
{
    public tk2dSpriteAnimationClip[] clips = new tk2dSpriteAnimationClip[0];
}

public class tk2dSpriteAnimator : MonoBehaviour
{
    [SerializeField]
    private tk2dSpriteAnimation m_library;
    private tk2dSpriteAnimationClip m_currentClip;
    private tk2dBaseSprite m_sprite;
    private float m_clipTime;
    private bool m_playing;

    public Action<tk2dSpriteAnimator, tk2dSpriteAnimationClip> AnimationCompleted;

    public tk2dSpriteAnimation Library
    {
        get { return m_library; }
        set { m_library = value; }
    }

    public tk2dSpriteAnimationClip CurrentClip
    {
        get { return m_currentClip; }
    }

    public tk2dBaseSprite Sprite
    {
        get
        {
            if (m_sprite == null)
            {
                m_sprite = GetComponent<tk2dBaseSprite>();
            }
            return m_sprite;
        }
    }

    public void Play(tk2dSpriteAnimationClip clip)
    {
        m_currentClip = clip;
        m_clipTime = 0f;
        m_playing = clip != null;
        SetFrame(0);
    }

    /// <summary>
    /// Advances the clip by the frame's scaled time; a Once clip stops on its last frame and
    /// reports AnimationCompleted after frames / fps seconds (a clip without frames counts one).
    /// </summary>
    private void Update()
    {
        if (!m_playing)
        {
            return;
        }
        m_clipTime += Time.deltaTime * m_currentClip.fps;
        int frameCount = Mathf.Max(1, m_currentClip.frames.Length);
        int frame = (int)m_clipTime;
        if (m_currentClip.wrapMode == tk2dSpriteAnimationClip.WrapMode.Once && frame >= frameCount)
        {
            m_playing = false;
            SetFrame(frameCount - 1);
            if (AnimationCompleted != null)
            {
                AnimationCompleted(this, m_currentClip);
            }
            return;
        }
        SetFrame(frame % frameCount);
    }

    private void SetFrame(int index)
    {
        if (m_currentClip == null || index >= m_currentClip.frames.Length || Sprite == null)
        {
            return;
        }
        tk2dSpriteAnimationFrame frame = m_currentClip.frames[index];
        Sprite.SetSprite(frame.spriteCollection, frame.spriteId);
    }
}
