/*
 * Holds a singleton's choice of which inspector-configured hand animation is active. PlayAnimation
 * stops the current entry, then stores the first AnimationData whose enum matches; Stop clears it.
 * The properties expose the stored entry, with its text and position, to other code.
 */
using System;
using UnityEngine;

public class TutorialHand : MonoBehaviour
{
    [Serializable]
    public class AnimationData
    {
        public EAnimation animation;
        public string text = string.Empty;
        public Vector3 position = Vector3.zero;
    }

    public enum EAnimation
    {
        Press,
        Dribble,
        Pass,
        Shoot,
        Tackle,
    }

    // Singleton instance.
    private static TutorialHand s_instance = null;

    /// <summary>
    /// When several entries share an enum value, FindAnimation only ever returns the first.
    /// </summary>
    public AnimationData[] m_animations;

    private AnimationData m_activeAnimation = null;

    /// <summary>
    /// Gets the singleton instance.
    /// </summary>
    public static TutorialHand Instance
    {
        get
        {
            if (s_instance == null)
            {
                throw new UnityException("TutorialHand: Missing instance!");
            }
            return s_instance;
        }
    }

    /// <summary>
    /// Asks whether singleton instance exists.
    /// </summary>
    public static bool HasInstance
    {
        get { return s_instance != null; }
    }

    private void Awake()
    {
        if (s_instance != null)
        {
            // A second TutorialHand in the scene throws here, and the first stays the instance.
            throw new UnityException("TutorialHand: Only one instance allowed!");
        }
        s_instance = this;
    }

    public bool HasActiveAnimation          { get { return m_activeAnimation != null; } }
    /// <summary>
    /// Throws a NullReferenceException when nothing is active; check HasActiveAnimation first.
    /// </summary>
    public EAnimation ActiveAnimation       { get { return m_activeAnimation.animation; } }
    public AnimationData ActiveAnimationData      { get { return m_activeAnimation; } }

    // Use this for initialization
    private void Start()
    {
    }

    public void PlayAnimation(EAnimation animation)
    {
        if (m_activeAnimation != null)
        {
            Stop();
        }
        // If no entry matches, the active animation stays null and HasActiveAnimation is false.
        m_activeAnimation = FindAnimation(animation);
    }

    public void Stop()
    {
        if (m_activeAnimation == null)
        {
            return;
        }

        m_activeAnimation = null;
    }

    private AnimationData FindAnimation(EAnimation animation)
    {
        foreach (AnimationData data in m_animations)
        {
            if (data.animation == animation)
            {
                return data;
            }
        }
        return null;
    }
}
