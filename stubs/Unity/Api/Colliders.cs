// Stand-in for UnityEngine.Collider, BoxCollider, CapsuleCollider and SphereCollider: world bounds and trigger enter/exit messages.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Enabled colliders on active objects are checked once per frame (UnityHost.PhysicsStep): when the world bounds of
    /// two of them, one a trigger, start or stop overlapping, OnTriggerEnter/OnTriggerExit(Collider other) go to both objects.
    /// Derives from Behaviour (Unity: Component with its own enabled) so that OnEnable/OnDisable register it.
    /// </summary>
    public abstract partial class Collider : Behaviour
    {
        private static readonly List<Collider> s_Active = new List<Collider>();
        private static readonly List<(Collider m_A, Collider m_B)> s_Touching = new List<(Collider, Collider)>();
        private static readonly HashSet<long> s_TouchingKeys = new HashSet<long>();

        [SerializeField] private bool m_IsTrigger;

        static Collider()
        {
            UnityHost.PhysicsStep += Step;
        }

        public bool isTrigger
        {
            get { return m_IsTrigger; }
            set { m_IsTrigger = value; }
        }

        /// <summary>World axis-aligned box around the collider's local box.</summary>
        public Bounds bounds
        {
            get
            {
                GetLocalBox(out Vector3 l_Center, out Vector3 l_Extents);
                Bounds l_Bounds = new Bounds(WorldPoint(l_Center), Vector3.zero);
                for (int i = 0; i < 8; i++)
                {
                    Vector3 l_Corner = new Vector3((i & 1) == 0 ? -l_Extents.x : l_Extents.x, (i & 2) == 0 ? -l_Extents.y : l_Extents.y,
                                                   (i & 4) == 0 ? -l_Extents.z : l_Extents.z);
                    l_Bounds.Encapsulate(WorldPoint(l_Center + l_Corner));
                }
                return l_Bounds;
            }
        }

        internal abstract void GetLocalBox(out Vector3 o_Center, out Vector3 o_Extents);

        private Vector3 WorldPoint(Vector3 i_Local)
        {
            for (Transform l_T = transform; l_T != null; l_T = l_T.parent)
            {
                i_Local = l_T.localPosition + l_T.localRotation * Vector3.Scale(l_T.localScale, i_Local);
            }
            return i_Local;
        }

        private void OnEnable()
        {
            if (!s_Active.Contains(this))
            {
                s_Active.Add(this);
            }
        }

        private void OnDisable()
        {
            s_Active.Remove(this);
        }

        private static bool Counts(Collider i_Collider)
        {
            return i_Collider != null && s_Active.Contains(i_Collider) && i_Collider.enabled && i_Collider.gameObject.activeInHierarchy;
        }

        private static long PairKey(Collider i_A, Collider i_B)
        {
            long l_A = i_A.GetHashCode();
            long l_B = i_B.GetHashCode();
            return l_A < l_B ? (l_A << 32) | (uint)l_B : (l_B << 32) | (uint)l_A;
        }

        private static void Step()
        {
            Collider[] l_Colliders = s_Active.FindAll(Counts).ToArray();
            Bounds[] l_Bounds = Array.ConvertAll(l_Colliders, c => c.bounds);
            for (int i = s_Touching.Count - 1; i >= 0; i--)
            {
                (Collider l_A, Collider l_B) = s_Touching[i];
                int l_IndexA = Array.FindIndex(l_Colliders, c => ReferenceEquals(c, l_A));
                int l_IndexB = Array.FindIndex(l_Colliders, c => ReferenceEquals(c, l_B));
                if (l_IndexA < 0 || l_IndexB < 0 || !(l_A.isTrigger || l_B.isTrigger) || !l_Bounds[l_IndexA].Intersects(l_Bounds[l_IndexB]))
                {
                    s_Touching.RemoveAt(i);
                    s_TouchingKeys.Remove(PairKey(l_A, l_B));
                    Send(l_A, "OnTriggerExit", l_B);
                    Send(l_B, "OnTriggerExit", l_A);
                }
            }
            for (int i = 0; i < l_Colliders.Length; i++)
            {
                for (int j = i + 1; j < l_Colliders.Length; j++)
                {
                    Collider l_A = l_Colliders[i];
                    Collider l_B = l_Colliders[j];
                    // Unlike Unity, neither object needs a Rigidbody here, and any overlap of the
                    // world axis-aligned bounds counts as contact, so spheres, capsules and
                    // rotated boxes start touching earlier than their real shapes would.
                    if ((l_A.isTrigger || l_B.isTrigger) && !ReferenceEquals(l_A.gameObject, l_B.gameObject) && l_Bounds[i].Intersects(l_Bounds[j])
                        && !s_TouchingKeys.Contains(PairKey(l_A, l_B)) && Counts(l_A) && Counts(l_B))
                    {
                        s_Touching.Add((l_A, l_B));
                        s_TouchingKeys.Add(PairKey(l_A, l_B));
                        Send(l_A, "OnTriggerEnter", l_B);
                        Send(l_B, "OnTriggerEnter", l_A);
                    }
                }
            }
        }

        private static void Send(Collider i_To, string i_Message, Collider i_Other)
        {
            if (i_To != null && i_To.gameObject.activeInHierarchy)
            {
                i_To.gameObject.SendMessage(i_Message, i_Other, SendMessageOptions.DontRequireReceiver);
            }
        }
    }

    public partial class BoxCollider : Collider
    {
        [SerializeField] private Vector3 m_Center;
        [SerializeField] private Vector3 m_Size = Vector3.one;

        public Vector3 center
        {
            get { return m_Center; }
            set { m_Center = value; }
        }

        public Vector3 size
        {
            get { return m_Size; }
            set { m_Size = value; }
        }

        internal override void GetLocalBox(out Vector3 o_Center, out Vector3 o_Extents)
        {
            o_Center = m_Center;
            o_Extents = m_Size * 0.5f;
        }
    }

    public partial class CapsuleCollider : Collider
    {
        [SerializeField] private Vector3 m_Center;
        [SerializeField] private float m_Radius = 0.5f;
        [SerializeField] private float m_Height = 2f;
        [SerializeField] private int m_Direction = 1;

        public Vector3 center
        {
            get { return m_Center; }
            set { m_Center = value; }
        }

        public float radius
        {
            get { return m_Radius; }
            set { m_Radius = value; }
        }

        /// <summary>
        /// The capsule is treated here as its enclosing box, and height and direction are only
        /// serialized, while Unity exposes both as properties and tests the real capsule shape.
        /// </summary>
        internal override void GetLocalBox(out Vector3 o_Center, out Vector3 o_Extents)
        {
            float l_Half = Mathf.Max(m_Height * 0.5f, m_Radius);
            o_Center = m_Center;
            o_Extents = new Vector3(m_Direction == 0 ? l_Half : m_Radius, m_Direction == 1 ? l_Half : m_Radius, m_Direction == 2 ? l_Half : m_Radius);
        }
    }

    public partial class SphereCollider : Collider
    {
        [SerializeField] private Vector3 m_Center;
        [SerializeField] private float m_Radius = 0.5f;

        public Vector3 center
        {
            get { return m_Center; }
            set { m_Center = value; }
        }

        public float radius
        {
            get { return m_Radius; }
            set { m_Radius = value; }
        }

        internal override void GetLocalBox(out Vector3 o_Center, out Vector3 o_Extents)
        {
            o_Center = m_Center;
            // Non-uniform scale stretches this box per axis in WorldPoint, whereas Unity scales a
            // sphere collider's radius by the largest axis of the scale.
            o_Extents = new Vector3(m_Radius, m_Radius, m_Radius);
        }
    }
}
