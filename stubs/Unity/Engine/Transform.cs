// Stand-in for UnityEngine.Transform and RectTransform: hierarchy, sibling order, local and world position/rotation/scale.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public partial class Transform : Component, IEnumerable
    {
        internal Transform m_Parent;
        internal readonly List<Transform> m_Children = new List<Transform>();
        internal Vector3 m_LocalPosition = Vector3.zero;
        internal Quaternion m_LocalRotation = Quaternion.identity;
        internal Vector3 m_LocalScale = Vector3.one;

        internal Transform()
        {
        }

        #region Hierarchy
        public Transform parent
        {
            get { return m_Parent; }
            set { SetParent(value, true); }
        }

        public int childCount => m_Children.Count;

        public Transform GetChild(int index) => m_Children[index];

        /// <summary>worldPositionStays keeps the world pose (the local values change), false keeps the local values.</summary>
        public void SetParent(Transform p, bool worldPositionStays = true)
        {
            if (p is not null && p.m_Destroyed)
            {
                p = null;
            }
            if (ReferenceEquals(p, m_Parent))
            {
                return;
            }
            for (Transform t = p; t is not null; t = t.m_Parent)
            {
                if (ReferenceEquals(t, this))
                {
                    Debug.LogError("SetParent: a transform can't be its own ancestor.");
                    return;
                }
            }
            bool l_WasActive = m_GameObject.activeInHierarchy;
            Vector3 l_Position = position;
            Quaternion l_Rotation = rotation;
            Vector3 l_Scale = lossyScale;
            m_Parent?.m_Children.Remove(this);
            m_Parent = p;
            p?.m_Children.Add(this);
            if (worldPositionStays)
            {
                position = l_Position;
                rotation = l_Rotation;
                m_LocalScale = p is null ? l_Scale : Divide(l_Scale, p.lossyScale);
            }
            UnityHost.ActivationChanged(m_GameObject, l_WasActive);
        }

        /// <summary>
        /// In Unity a root transform has an index among its scene's root objects. Here every root
        /// gives 0, and SetSiblingIndex on a root does nothing.
        /// </summary>
        public int GetSiblingIndex() => m_Parent is null ? 0 : m_Parent.m_Children.IndexOf(this);

        /// <summary>The index is clamped to the sibling range (int.MaxValue = last).</summary>
        public void SetSiblingIndex(int index)
        {
            if (m_Parent is null)
            {
                return;
            }
            List<Transform> l_List = m_Parent.m_Children;
            l_List.Remove(this);
            l_List.Insert(System.Math.Clamp(index, 0, l_List.Count), this);
        }

        /// <summary>A descendant by "Child/Grandchild" path of names (inactive ones included), or null.</summary>
        public Transform Find(string n)
        {
            Transform l_Current = this;
            foreach (string l_Part in n.Split('/'))
            {
                l_Current = l_Current.m_Children.Find(c => c.m_GameObject.m_Name == l_Part);
                if (l_Current is null)
                {
                    return null;
                }
            }
            return l_Current;
        }

        public Transform FindChild(string n) => Find(n);

        /// <summary>
        /// This iterates over a copy of the child list, unlike Unity's enumerator, which reads
        /// children by index as it goes. Reparenting or destroying children inside a foreach here
        /// skips none of them.
        /// </summary>
        public IEnumerator GetEnumerator() => m_Children.ToArray().GetEnumerator();
        #endregion

        #region Pose
        public Vector3 localPosition
        {
            get => m_LocalPosition;
            set => m_LocalPosition = value;
        }

        public Quaternion localRotation
        {
            get => m_LocalRotation;
            set => m_LocalRotation = value;
        }

        public Vector3 localScale
        {
            get => m_LocalScale;
            set => m_LocalScale = value;
        }

        public Vector3 localEulerAngles
        {
            get { return m_LocalRotation.eulerAngles; }
            set { m_LocalRotation = Quaternion.Euler(value); }
        }

        public Vector3 position
        {
            get { return m_Parent is null ? m_LocalPosition : m_Parent.TransformPoint(m_LocalPosition); }
            set { m_LocalPosition = m_Parent is null ? value : m_Parent.InverseTransformPoint(value); }
        }

        public Quaternion rotation
        {
            get { return m_Parent is null ? m_LocalRotation : m_Parent.rotation * m_LocalRotation; }
            set { m_LocalRotation = m_Parent is null ? value : Quaternion.Inverse(m_Parent.rotation) * value; }
        }

        public Vector3 eulerAngles
        {
            get { return rotation.eulerAngles; }
            set { rotation = Quaternion.Euler(value); }
        }

        public Vector3 lossyScale => m_Parent is null ? m_LocalScale : Vector3.Scale(m_Parent.lossyScale, m_LocalScale);

        public Vector3 forward => rotation * Vector3.forward;

        public Vector3 up => rotation * Vector3.up;

        public Vector3 right => rotation * Vector3.right;

        public Vector3 TransformPoint(Vector3 p)
        {
            for (Transform t = this; t is not null; t = t.m_Parent)
            {
                p = t.m_LocalPosition + t.m_LocalRotation * Vector3.Scale(t.m_LocalScale, p);
            }
            return p;
        }

        public Vector3 InverseTransformPoint(Vector3 p)
        {
            Vector3 l_Local = m_Parent is null ? p : m_Parent.InverseTransformPoint(p);
            return Divide(Quaternion.Inverse(m_LocalRotation) * (l_Local - m_LocalPosition), m_LocalScale);
        }

        /// <summary>Euler angles (degrees) applied in the transform's own space.</summary>
        public void Rotate(Vector3 eulers) => m_LocalRotation = m_LocalRotation * Quaternion.Euler(eulers);

        public void RotateAround(Vector3 point, Vector3 axis, float angle)
        {
            Quaternion l_Q = Quaternion.AngleAxis(angle, axis);
            position = point + l_Q * (position - point);
            rotation = l_Q * rotation;
        }

        public void LookAt(Transform target) => LookAt(target.position, Vector3.up);

        public void LookAt(Transform target, Vector3 worldUp) => LookAt(target.position, worldUp);

        public void LookAt(Vector3 worldPosition) => LookAt(worldPosition, Vector3.up);

        public void LookAt(Vector3 worldPosition, Vector3 worldUp)
        {
            Vector3 l_Dir = worldPosition - position;
            if (l_Dir.sqrMagnitude > 1e-12f)
            {
                rotation = Quaternion.LookRotation(l_Dir, worldUp);
            }
        }

        private static Vector3 Divide(Vector3 a, Vector3 b)
        {
            return new Vector3(b.x == 0f ? 0f : a.x / b.x, b.y == 0f ? 0f : a.y / b.y, b.z == 0f ? 0f : a.z / b.z);
        }

        internal virtual void CopyLocal(Transform i_From)
        {
            m_LocalPosition = i_From.m_LocalPosition;
            m_LocalRotation = i_From.m_LocalRotation;
            m_LocalScale = i_From.m_LocalScale;
        }
        #endregion
    }

    /// <summary>UI transform; anchoredPosition is the local x/y (no parent rectangle is laid out).</summary>
    public partial class RectTransform : Transform
    {
        internal Vector2 m_SizeDelta = new Vector2(100f, 100f);
        internal Vector2 m_AnchorMin = new Vector2(0.5f, 0.5f);
        internal Vector2 m_AnchorMax = new Vector2(0.5f, 0.5f);
        internal Vector2 m_Pivot = new Vector2(0.5f, 0.5f);

        internal RectTransform()
        {
        }

        public Vector2 anchoredPosition
        {
            get { return new Vector2(m_LocalPosition.x, m_LocalPosition.y); }
            set { m_LocalPosition = new Vector3(value.x, value.y, m_LocalPosition.z); }
        }

        public Vector2 sizeDelta
        {
            get { return m_SizeDelta; }
            set { m_SizeDelta = value; }
        }

        public Vector2 anchorMin
        {
            get { return m_AnchorMin; }
            set { m_AnchorMin = value; }
        }

        public Vector2 anchorMax
        {
            get { return m_AnchorMax; }
            set { m_AnchorMax = value; }
        }

        public Vector2 pivot
        {
            get { return m_Pivot; }
            set { m_Pivot = value; }
        }

        internal override void CopyLocal(Transform i_From)
        {
            base.CopyLocal(i_From);
            if (i_From is RectTransform l_Rect)
            {
                m_SizeDelta = l_Rect.m_SizeDelta;
                m_AnchorMin = l_Rect.m_AnchorMin;
                m_AnchorMax = l_Rect.m_AnchorMax;
                m_Pivot = l_Rect.m_Pivot;
            }
        }
    }
}
