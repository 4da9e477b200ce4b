// Stand-in for the Unity engine: Ray, RaycastHit and Physics.RaycastAll over the collider bounds (x/y only).
using System.Collections.Generic;

namespace UnityEngine
{
    public partial struct Ray
    {
        private Vector3 m_Origin;
        private Vector3 m_Direction;

        public Ray(Vector3 origin, Vector3 direction)
        {
            m_Origin = origin;
            m_Direction = direction.normalized;
        }

        internal Vector3 origin { get { return m_Origin; } }
    }

    public partial struct RaycastHit
    {
        private Collider m_Collider;

        internal RaycastHit(Collider collider)
        {
            m_Collider = collider;
        }

        public Collider collider { get { return m_Collider; } }
    }

    public partial class Physics
    {
        private const int IgnoreRaycastLayerIndex = 2;

        /// <summary>
        /// Hits every enabled collider on an active object whose bounds hold the ray's origin in x and y,
        /// except on the Ignore Raycast layer (2), which Unity's default layer mask leaves out.
        /// </summary>
        public static RaycastHit[] RaycastAll(Ray ray)
        {
            List<RaycastHit> hits = new List<RaycastHit>();
            foreach (GameObject go in EngineLoop.s_objects)
            {
                if (go.m_destroyed || !go.activeInHierarchy || go.layer == IgnoreRaycastLayerIndex)
                    continue;
                foreach (Component c in go.m_components)
                {
                    Collider col = c as Collider;
                    if (col == null || !col.enabled)
                        continue;
                    Bounds b = col.bounds;
                    Vector3 p = ray.origin;
                    p.z = b.center.z;
                    if (b.Contains(p))
                        hits.Add(new RaycastHit(col));
                }
            }
            return hits.ToArray();
        }
    }
}
