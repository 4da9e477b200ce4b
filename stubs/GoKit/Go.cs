// Stand-in for GoKit (prime31): Go, the tween runner; Go.to starts a tween that a hidden "GoKit" object updates each frame.
using System.Collections.Generic;
using UnityEngine;

public class Go : MonoBehaviour
{
    private static Go s_instance;

    private readonly List<GoTween> m_tweens = new List<GoTween>();

    private static Go Instance
    {
        get
        {
            if (s_instance == null)
            {
                GameObject gameObject = new GameObject("GoKit");
                DontDestroyOnLoad(gameObject);
                s_instance = gameObject.AddComponent<Go>();
            }
            return s_instance;
        }
    }

    public static GoTween to(object target, float duration, GoTweenConfig config)
    {
        GoTween tween = new GoTween(target, duration, config);
        Instance.m_tweens.Add(tween);
        return tween;
    }

    public static bool removeTween(AbstractGoTween tween)
    {
        GoTween goTween = tween as GoTween;
        return goTween != null && s_instance != null && s_instance.m_tweens.Remove(goTween);
    }

    private void Update()
    {
        // A copy, because onComplete may start or remove tweens.
        foreach (GoTween tween in m_tweens.ToArray())
        {
            if (m_tweens.Contains(tween) && tween.Update())
            {
                m_tweens.Remove(tween);
            }
        }
    }
}
