// Stand-in for GoKit (prime31): GoTween, GoTweenConfig and their enums; eased float/Color/Vector3 properties set by reflection.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

/// <summary>
/// GoKit's own GoEaseType has many more curves (quad, cubic, back, bounce and others); this stub
/// keeps only these three.
/// </summary>
public enum GoEaseType
{
    Linear,
    SineInOut,
    SineOut
}

public enum GoLoopType
{
    RestartFromBeginning,
    PingPong
}

public enum GoUpdateType
{
    Update,
    TimeScaleIndependentUpdate
}

public abstract class AbstractGoTween
{
}

public class GoTweenConfig
{
    internal class Property
    {
        public string name;
        public object endValue;
        public bool isRelative;
        public object startValue;
    }

    internal readonly List<Property> m_properties = new List<Property>();
    internal float m_delay;
    internal int m_iterations = 1;
    internal GoLoopType m_loopType = GoLoopType.RestartFromBeginning;
    internal GoEaseType m_easeType = GoEaseType.Linear;
    internal GoUpdateType m_updateType = GoUpdateType.Update;
    internal Action<AbstractGoTween> m_onComplete;

    public GoTweenConfig floatProp(string propertyName, float endValue, bool isRelative = false)
    {
        m_properties.Add(new Property { name = propertyName, endValue = endValue, isRelative = isRelative });
        return this;
    }

    public GoTweenConfig colorProp(string propertyName, Color endValue, bool isRelative = false)
    {
        m_properties.Add(new Property { name = propertyName, endValue = endValue, isRelative = isRelative });
        return this;
    }

    public GoTweenConfig scale(float endValue, bool isRelative = false)
    {
        m_properties.Add(new Property { name = "localScale", endValue = new Vector3(endValue, endValue, endValue), isRelative = isRelative });
        return this;
    }

    public GoTweenConfig setDelay(float seconds)
    {
        m_delay = seconds;
        return this;
    }

    public GoTweenConfig setEaseType(GoEaseType easeType)
    {
        m_easeType = easeType;
        return this;
    }

    public GoTweenConfig setIterations(int iterations, GoLoopType loopType)
    {
        m_iterations = iterations;
        m_loopType = loopType;
        return this;
    }

    public GoTweenConfig setUpdateType(GoUpdateType setUpdateType)
    {
        m_updateType = setUpdateType;
        return this;
    }

    public GoTweenConfig onComplete(Action<AbstractGoTween> onComplete)
    {
        m_onComplete = onComplete;
        return this;
    }
}

public class GoTween : AbstractGoTween
{
    private readonly object m_target;
    private readonly float m_duration;
    private readonly GoTweenConfig m_config;
    private float m_elapsed;
    private bool m_started;

    public GoTween(object target, float duration, GoTweenConfig config)
    {
        m_target = target;
        m_duration = duration;
        m_config = config;
    }

    /// <summary>
    /// Advances by the frame's scaled (or unscaled) time. After the delay the start values are
    /// read; each iteration eases from start to end (backwards on odd ping-pong iterations); after
    /// all iterations (-1: never) the last value is set, onComplete runs and true is returned.
    /// </summary>
    internal bool Update()
    {
        // A destroyed target ends the tween silently, as GoKit's target validation does.
        UnityEngine.Object unityTarget = m_target as UnityEngine.Object;
        if (m_target == null || (unityTarget is object && unityTarget == null))
        {
            return true;
        }
        m_elapsed += m_config.m_updateType == GoUpdateType.TimeScaleIndependentUpdate ? Time.unscaledDeltaTime : Time.deltaTime;
        float time = m_elapsed - m_config.m_delay;
        if (time < 0f)
        {
            return false;
        }
        if (!m_started)
        {
            m_started = true;
            foreach (GoTweenConfig.Property property in m_config.m_properties)
            {
                property.startValue = GetValue(property.name);
                if (property.isRelative)
                {
                    property.endValue = Lerp(property.startValue, property.endValue, 1f, true);
                }
            }
        }
        int iteration = m_duration > 0f ? (int)(time / m_duration) : int.MaxValue;
        bool done = m_config.m_iterations >= 0 && iteration >= m_config.m_iterations;
        float fraction = done ? 1f : (time - iteration * m_duration) / m_duration;
        if (done)
        {
            iteration = m_config.m_iterations - 1;
        }
        if (m_config.m_loopType == GoLoopType.PingPong && iteration % 2 == 1)
        {
            fraction = 1f - fraction;
        }
        float eased = Ease(fraction);
        foreach (GoTweenConfig.Property property in m_config.m_properties)
        {
            SetValue(property.name, Lerp(property.startValue, property.endValue, eased, false));
        }
        if (done && m_config.m_onComplete != null)
        {
            m_config.m_onComplete(this);
        }
        return done;
    }

    private float Ease(float t)
    {
        switch (m_config.m_easeType)
        {
            case GoEaseType.SineInOut:
                return -0.5f * (Mathf.Cos(Mathf.PI * t) - 1f);
            case GoEaseType.SineOut:
                return Mathf.Sin(t * Mathf.PI * 0.5f);
            default:
                return t;
        }
    }

    // Blends (or, with add, sums) the float, Color and Vector3 values GoKit's properties hold.
    private static object Lerp(object from, object to, float t, bool add)
    {
        if (from is float)
        {
            float a = (float)from, b = (float)to;
            return add ? a + b : a + (b - a) * t;
        }
        if (from is Color)
        {
            Color a = (Color)from, b = (Color)to;
            return add ? new Color(a.r + b.r, a.g + b.g, a.b + b.b, a.a + b.a)
                : new Color(a.r + (b.r - a.r) * t, a.g + (b.g - a.g) * t, a.b + (b.b - a.b) * t, a.a + (b.a - a.a) * t);
        }
        Vector3 u = (Vector3)from, v = (Vector3)to;
        return add ? u + v : u + (v - u) * t;
    }

    private object GetValue(string name)
    {
        PropertyInfo property = m_target.GetType().GetProperty(name, BindingFlags.Public | BindingFlags.Instance);
        return property != null ? property.GetValue(m_target) : m_target.GetType().GetField(name, BindingFlags.Public | BindingFlags.Instance).GetValue(m_target);
    }

    private void SetValue(string name, object value)
    {
        PropertyInfo property = m_target.GetType().GetProperty(name, BindingFlags.Public | BindingFlags.Instance);
        if (property != null)
        {
            property.SetValue(m_target, value);
        }
        else
        {
            m_target.GetType().GetField(name, BindingFlags.Public | BindingFlags.Instance).SetValue(m_target, value);
        }
    }
}
