// Stand-in for the Unity engine: Component, Behaviour, MonoBehaviour, Transform, RectTransform and the
// plain built-in components (Camera, Canvas, CanvasGroup, Renderer, Collider, AudioSource).
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public partial class Component : Object
    {
        internal GameObject m_gameObject;

        public GameObject gameObject
        {
            get { return m_gameObject; }
        }

        public Transform transform
        {
            get { return m_gameObject.m_transform; }
        }

        internal override string GetName()
        {
            return ReferenceEquals(m_gameObject, null) ? m_name : m_gameObject.m_name;
        }

        internal override void SetName(string value)
        {
            if (ReferenceEquals(m_gameObject, null))
                m_name = value;
            else
                m_gameObject.m_name = value;
        }

        public T GetComponent<T>()
        {
            return m_gameObject.GetComponent<T>();
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            return m_gameObject.GetComponentsInChildren<T>(includeInactive);
        }
    }

    public partial class Behaviour : Component
    {
        [SerializeField]
        internal bool m_enabled = true;

        public bool enabled
        {
            get { return m_enabled; }
            set
            {
                if (m_enabled == value)
                    return;
                m_enabled = value;
                MonoBehaviour mb = this as MonoBehaviour;
                if (mb != null && !ReferenceEquals(m_gameObject, null) && m_gameObject.activeInHierarchy)
                    EngineLoop.OnEnabledChanged(mb, value);
            }
        }
    }

    public partial class MonoBehaviour : Behaviour
    {
        internal bool m_awoken;
        internal bool m_started;
        internal bool m_onEnableSent;

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            return EngineLoop.StartCoroutine(this, routine, null);
        }

        public Coroutine StartCoroutine(string methodName)
        {
            return StartCoroutine(methodName, null);
        }

        public Coroutine StartCoroutine(string methodName, object value)
        {
            System.Reflection.MethodInfo m = EngineLoop.FindMethod(GetType(), methodName, true);
            if (m == null || !typeof(IEnumerator).IsAssignableFrom(m.ReturnType))
            {
                Debug.LogError("Coroutine '" + methodName + "' couldn't be started!");
                return null;
            }
            IEnumerator routine = (IEnumerator)EngineLoop.Invoke(m, this, m.GetParameters().Length == 1 ? new object[] { value } : null);
            return routine == null ? null : EngineLoop.StartCoroutine(this, routine, methodName);
        }

        public void StopCoroutine(string methodName)
        {
            EngineLoop.StopCoroutines(this, methodName);
        }

        public void StopCoroutine(Coroutine routine)
        {
            routine.m_done = true;
            EngineLoop.s_coroutines.Remove(routine);
        }

        public void StopAllCoroutines()
        {
            EngineLoop.StopCoroutines(this, null);
        }
    }

    public partial class Transform : Component
    {
        internal Transform m_parent;
        internal readonly List<Transform> m_children = new List<Transform>();
        [SerializeField]
        internal Vector3 m_localPosition;
        [SerializeField]
        internal Quaternion m_localRotation = Quaternion.identity;
        [SerializeField]
        internal Vector3 m_localScale = Vector3.one;

        public Vector3 localPosition
        {
            get { return m_localPosition; }
            set { m_localPosition = value; }
        }

        public Quaternion localRotation
        {
            get { return m_localRotation; }
            set { m_localRotation = value; }
        }

        public Vector3 localScale
        {
            get { return m_localScale; }
            set { m_localScale = value; }
        }

        internal Vector3 lossyScale
        {
            get { return ReferenceEquals(m_parent, null) ? m_localScale : Vector3.Scale(m_parent.lossyScale, m_localScale); }
        }

        internal Quaternion rotation
        {
            get { return ReferenceEquals(m_parent, null) ? m_localRotation : m_parent.rotation * m_localRotation; }
            set { m_localRotation = ReferenceEquals(m_parent, null) ? value : Quaternion.Inverse(m_parent.rotation) * value; }
        }

        public Vector3 position
        {
            get { return ReferenceEquals(m_parent, null) ? m_localPosition : m_parent.TransformPoint(m_localPosition); }
            set { m_localPosition = ReferenceEquals(m_parent, null) ? value : m_parent.InverseTransformPoint(value); }
        }

        public Vector3 right
        {
            get { return rotation * Vector3.right; }
            set { rotation = Quaternion.FromToRotation(Vector3.right, value); }
        }

        public Transform parent
        {
            get { return m_parent; }
            set { SetParent(value); }
        }

        public int childCount
        {
            get { return m_children.Count; }
        }

        public Transform GetChild(int index)
        {
            if (index < 0 || index >= m_children.Count)
                throw new UnityException("Transform child out of bounds");
            return m_children[index];
        }

        internal Vector3 TransformPoint(Vector3 point)
        {
            return position + rotation * Vector3.Scale(lossyScale, point);
        }

        public Vector3 InverseTransformPoint(Vector3 position)
        {
            Vector3 s = lossyScale;
            Vector3 local = Quaternion.Inverse(rotation) * (position - this.position);
            return new Vector3(s.x != 0f ? local.x / s.x : 0f, s.y != 0f ? local.y / s.y : 0f, s.z != 0f ? local.z / s.z : 0f);
        }

        public Vector3 TransformDirection(Vector3 direction)
        {
            return rotation * direction;
        }

        /// <summary>Keeps the world position, rotation and scale, like the engine's SetParent(p).</summary>
        public void SetParent(Transform p)
        {
            if (ReferenceEquals(p, m_parent))
                return;
            for (Transform t = p; !ReferenceEquals(t, null); t = t.m_parent)
            {
                if (ReferenceEquals(t, this))
                    return;
            }
            Vector3 worldPosition = position;
            Quaternion worldRotation = rotation;
            Vector3 worldScale = lossyScale;
            bool wasActive = m_gameObject.activeInHierarchy;
            SetParentRaw(p);
            position = worldPosition;
            rotation = worldRotation;
            if (!ReferenceEquals(p, null))
            {
                Vector3 ps = p.lossyScale;
                m_localScale = new Vector3(ps.x != 0f ? worldScale.x / ps.x : 0f, ps.y != 0f ? worldScale.y / ps.y : 0f, ps.z != 0f ? worldScale.z / ps.z : 0f);
            }
            else
            {
                m_localScale = worldScale;
            }
            bool isActive = m_gameObject.activeInHierarchy;
            if (wasActive != isActive)
                EngineLoop.OnActiveChanged(m_gameObject, isActive);
        }

        internal void SetParentRaw(Transform p)
        {
            if (!ReferenceEquals(m_parent, null))
                m_parent.m_children.Remove(this);
            m_parent = p;
            if (!ReferenceEquals(p, null))
                p.m_children.Add(this);
        }

        internal void ReplaceWith(Transform replacement)
        {
            GameObject go = m_gameObject;
            replacement.m_gameObject = go;
            replacement.m_localPosition = m_localPosition;
            replacement.m_localRotation = m_localRotation;
            replacement.m_localScale = m_localScale;
            replacement.m_parent = m_parent;
            if (!ReferenceEquals(m_parent, null))
                m_parent.m_children[m_parent.m_children.IndexOf(this)] = replacement;
            foreach (Transform child in m_children)
            {
                child.m_parent = replacement;
                replacement.m_children.Add(child);
            }
            m_children.Clear();
            go.m_components[go.m_components.IndexOf(this)] = replacement;
            go.m_transform = replacement;
            m_destroyed = true;
        }
    }

    public sealed partial class RectTransform : Transform
    {
        public enum Axis
        {
            Horizontal = 0,
            Vertical = 1
        }

        [SerializeField]
        internal Vector2 m_anchoredPosition;
        [SerializeField]
        internal Vector2 m_size;

        public Vector2 anchoredPosition
        {
            get { return m_anchoredPosition; }
            set { m_anchoredPosition = value; }
        }

        /// <summary>The rectangle around the pivot, which sits in the middle.</summary>
        public Rect rect
        {
            get { return new Rect(-m_size.x * 0.5f, -m_size.y * 0.5f, m_size.x, m_size.y); }
        }

        public void SetSizeWithCurrentAnchors(Axis axis, float size)
        {
            if (axis == Axis.Horizontal)
                m_size.x = size;
            else
                m_size.y = size;
        }
    }

    public sealed partial class Camera : Behaviour
    {
        /// <summary>The first enabled camera on an active object.</summary>
        public static Camera main
        {
            get
            {
                // Tags are not checked here, so the first enabled camera in creation order wins.
                // Unity returns the first enabled camera tagged MainCamera.
                foreach (GameObject go in EngineLoop.s_objects)
                {
                    Camera c = go.GetComponent<Camera>();
                    if (c != null && c.enabled && go.activeInHierarchy)
                        return c;
                }
                return null;
            }
        }

        public Ray ScreenPointToRay(Vector3 position)
        {
            // The direction is always the camera's forward, whatever the point. In Unity that
            // holds only for an orthographic camera; a perspective camera gives a direction that
            // changes with the point.
            return new Ray(ScreenToWorldPoint(new Vector3(position.x, position.y, 0f)), transform.rotation * Vector3.forward);
        }
    }

    public sealed partial class Canvas : Behaviour
    {
        /// <summary>
        /// Does nothing in this stub, while Unity updates the content of all canvases.
        /// </summary>
        public static void ForceUpdateCanvases()
        {
        }
    }

    public sealed partial class CanvasGroup : Behaviour
    {
        [SerializeField]
        internal float m_alpha = 1f;
        [SerializeField]
        internal bool m_blocksRaycasts = true;
        [SerializeField]
        internal bool m_interactable = true;

        public float alpha
        {
            get { return m_alpha; }
            set { m_alpha = Mathf.Clamp01(value); }
        }

        public bool blocksRaycasts
        {
            get { return m_blocksRaycasts; }
            set { m_blocksRaycasts = value; }
        }

        public bool interactable
        {
            get { return m_interactable; }
            set { m_interactable = value; }
        }
    }

    public partial class Renderer : Component
    {
        [SerializeField]
        internal bool m_enabled = true;
        [SerializeField]
        internal Material m_material;

        public bool enabled
        {
            get { return m_enabled; }
            set { m_enabled = value; }
        }

        public Material material
        {
            // Returns the stored material itself, making a blank one only when none is set. Unity
            // instead gives this renderer its own copy of the shared material on first access.
            get
            {
                if (ReferenceEquals(m_material, null))
                    m_material = new Material();
                return m_material;
            }
            set { m_material = value; }
        }
    }

    public partial class MeshRenderer : Renderer
    {
    }

    public sealed partial class TrailRenderer : Renderer
    {
    }

    public partial class Collider : Component
    {
        [SerializeField]
        internal bool m_enabled = true;

        public bool enabled
        {
            get { return m_enabled; }
            set { m_enabled = value; }
        }

        public Bounds bounds
        {
            get { return GetBounds(); }
        }

        internal virtual Bounds GetBounds()
        {
            return new Bounds(transform.position, Vector3.zero);
        }
    }

    public partial class BoxCollider : Collider
    {
        [SerializeField]
        internal Vector3 m_size = Vector3.one;
        [SerializeField]
        internal Vector3 m_center;

        public Vector3 size
        {
            get { return m_size; }
            set { m_size = value; }
        }

        internal override Bounds GetBounds()
        {
            // Rotation is left out, so the size is just lossy scale times box size. Unity's bounds
            // enclose the collider as it is rotated in world space.
            Vector3 s = transform.lossyScale;
            return new Bounds(transform.TransformPoint(m_center), Vector3.Scale(s, m_size));
        }
    }

    public sealed partial class AudioSource : Behaviour
    {
        internal bool m_playing;

        public void Play()
        {
            // Only a flag changes here and no clip is played, unlike in Unity.
            m_playing = true;
        }

        public void Pause()
        {
            m_playing = false;
        }
    }

    public sealed partial class AudioClip : Object
    {
    }
}
