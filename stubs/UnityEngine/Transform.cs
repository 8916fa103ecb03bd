// Stand-in for Unity: Transform and RectTransform (hierarchy, position, rotation about z, scale, rect).
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Keeps a parent-child tree with local position, Euler angles and scale, and finds world
    /// values by walking up the parents, applying each parent's scale and its turn about z only.
    /// </summary>
    public enum Space { World, Self }

    public class Transform : Component
    {
        internal Transform m_parent;
        internal readonly List<Transform> m_children = new List<Transform>();
        private Vector3 m_localPosition = Vector3.zero;
        private Vector3 m_localEuler = Vector3.zero;
        private Vector3 m_localScale = Vector3.one;

        public Transform parent
        {
            get { return m_parent; }
            set { SetParent(value, true); }
        }

        public void SetParent(Transform p)
        {
            SetParent(p, true);
        }

        public void SetParent(Transform parent, bool worldPositionStays)
        {
            if (ReferenceEquals(parent, m_parent))
                return;
            Vector3 world = position;
            Vector3 worldScale = lossyScale;
            bool wasActive = m_gameObject.activeInHierarchy;
            if (!ReferenceEquals(m_parent, null))
                m_parent.m_children.Remove(this);
            m_parent = parent;
            if (!ReferenceEquals(parent, null))
            {
                parent.m_children.Add(this);
                Engine.SetScene(m_gameObject, parent.m_gameObject.m_scene);
            }
            // Only world position and scale are kept; the local Euler angles stay as they were, so
            // under a rotated parent the world rotation changes, whereas Unity keeps world
            // rotation too.
            if (worldPositionStays)
            {
                position = world;
                Vector3 ps = ReferenceEquals(parent, null) ? Vector3.one : parent.lossyScale;
                m_localScale = new Vector3(Div(worldScale.x, ps.x), Div(worldScale.y, ps.y), Div(worldScale.z, ps.z));
            }
            bool isActive = m_gameObject.activeInHierarchy;
            if (wasActive != isActive)
                Engine.ActivationChanged(m_gameObject, isActive);
        }

        private static float Div(float a, float b)
        {
            return b == 0f ? a : a / b;
        }

        public Vector3 localPosition
        {
            get { return m_localPosition; }
            set { m_localPosition = value; }
        }

        public Vector3 localScale
        {
            get { return m_localScale; }
            set { m_localScale = value; }
        }

        public Vector3 lossyScale
        {
            get
            {
                if (ReferenceEquals(m_parent, null))
                    return m_localScale;
                Vector3 p = m_parent.lossyScale;
                return new Vector3(p.x * m_localScale.x, p.y * m_localScale.y, p.z * m_localScale.z);
            }
        }

        public Vector3 localEulerAngles
        {
            get { return m_localEuler; }
            set { m_localEuler = Normalize(value); }
        }

        public Vector3 eulerAngles
        {
            get
            {
                if (ReferenceEquals(m_parent, null))
                    return m_localEuler;
                return Normalize(m_parent.eulerAngles + m_localEuler);
            }
            set
            {
                Vector3 p = ReferenceEquals(m_parent, null) ? Vector3.zero : m_parent.eulerAngles;
                m_localEuler = Normalize(value - p);
            }
        }

        public Quaternion localRotation
        {
            get { return Quaternion.Euler(m_localEuler); }
            set { m_localEuler = value.eulerAngles; }
        }

        public Quaternion rotation
        {
            get { return Quaternion.Euler(eulerAngles); }
            set { eulerAngles = value.eulerAngles; }
        }

        public void Rotate(Vector3 eulers, Space relativeTo)
        {
            // relativeTo is ignored here: the angles are always added to the local ones and
            // wrapped into 0 to 360.
            m_localEuler = Normalize(m_localEuler + eulers);
        }

        public Vector3 position
        {
            get
            {
                if (ReferenceEquals(m_parent, null))
                    return m_localPosition;
                return m_parent.TransformPoint(m_localPosition);
            }
            set
            {
                if (ReferenceEquals(m_parent, null))
                    m_localPosition = value;
                else
                    m_localPosition = m_parent.InverseTransformPoint(value);
            }
        }

        internal Vector3 TransformPoint(Vector3 local)
        {
            Vector3 s = lossyScale;
            Vector3 scaled = new Vector3(local.x * s.x, local.y * s.y, local.z * s.z);
            // Only the z angle is applied, so a parent turned about x or y places its children as
            // if it were not, unlike Unity.
            return position + RotateZ(scaled, eulerAngles.z);
        }

        internal Vector3 InverseTransformPoint(Vector3 world)
        {
            Vector3 s = lossyScale;
            Vector3 d = RotateZ(world - position, -eulerAngles.z);
            return new Vector3(Div(d.x, s.x), Div(d.y, s.y), Div(d.z, s.z));
        }

        private static Vector3 RotateZ(Vector3 v, float degrees)
        {
            if (degrees == 0f)
                return v;
            double r = degrees * System.Math.PI / 180.0;
            float c = (float)System.Math.Cos(r), s = (float)System.Math.Sin(r);
            return new Vector3(v.x * c - v.y * s, v.x * s + v.y * c, v.z);
        }

        private static Vector3 Normalize(Vector3 e)
        {
            return new Vector3(Mathf.Repeat(e.x, 360f), Mathf.Repeat(e.y, 360f), Mathf.Repeat(e.z, 360f));
        }
    }

    public sealed class RectTransform : Transform
    {
        public Vector2 anchorMin = new Vector2(0.5f, 0.5f);
        public Vector2 anchorMax = new Vector2(0.5f, 0.5f);
        public Vector2 pivot = new Vector2(0.5f, 0.5f);
        public Vector2 sizeDelta = new Vector2(100f, 100f);

        public Vector2 anchoredPosition
        {
            // Here this is just localPosition's x and y; in Unity it is measured from the anchors'
            // reference point, so the two match only when that point is the parent's pivot.
            get { return localPosition; }
            set { localPosition = new Vector3(value.x, value.y, localPosition.z); }
        }

        // The rectangle in local space: anchors that meet give sizeDelta; stretched anchors add the parent's size.
        // A root canvas covers the screen (scaled by its scaleFactor).
        public Rect rect
        {
            get
            {
                Vector2 size = sizeDelta;
                RectTransform parentRect = parent as RectTransform;
                Canvas canvas = parentRect == null ? GetComponent<Canvas>() : null;
                if (canvas != null)
                    size = new Vector2(Screen.width, Screen.height) / canvas.scaleFactor;
                else if (parentRect != null)
                {
                    Rect p = parentRect.rect;
                    size = new Vector2(size.x + p.width * (anchorMax.x - anchorMin.x), size.y + p.height * (anchorMax.y - anchorMin.y));
                }
                return new Rect(-pivot.x * size.x, -pivot.y * size.y, size.x, size.y);
            }
        }

        public Vector2 offsetMin
        {
            get { return anchoredPosition - new Vector2(sizeDelta.x * pivot.x, sizeDelta.y * pivot.y); }
            set
            {
                Vector2 offset = value - offsetMin;
                sizeDelta = sizeDelta - offset;
                anchoredPosition = anchoredPosition + new Vector2(offset.x * (1f - pivot.x), offset.y * (1f - pivot.y));
            }
        }

        public Vector2 offsetMax
        {
            get { return anchoredPosition + new Vector2(sizeDelta.x * (1f - pivot.x), sizeDelta.y * (1f - pivot.y)); }
            set
            {
                Vector2 offset = value - offsetMax;
                sizeDelta = sizeDelta + offset;
                anchoredPosition = anchoredPosition + new Vector2(offset.x * pivot.x, offset.y * pivot.y);
            }
        }
    }
}
