// Stand-in for UnityEngine.Renderer, MeshRenderer, MeshFilter, Mesh, Material, Sprite and RenderSettings/FogMode (kept as data; nothing is drawn).
using System.Collections.Generic;

namespace UnityEngine
{
    public enum FogMode
    {
        Linear = 1,
        Exponential = 2,
        ExponentialSquared = 3,
    }

    /// <summary>The scene's fog settings, kept as values.</summary>
    public static partial class RenderSettings
    {
        public static bool fog { get; set; }
        public static Color fogColor { get; set; } = new Color(0.5f, 0.5f, 0.5f, 1f);
        public static FogMode fogMode { get; set; } = FogMode.ExponentialSquared;
        public static float fogDensity { get; set; } = 0.01f;
        public static float fogStartDistance { get; set; }
        public static float fogEndDistance { get; set; } = 300f;
    }

    public partial class Renderer : Component
    {
        [SerializeField] private bool m_Enabled = true;
        [SerializeField] private Material[] m_Materials = new Material[0];
        [SerializeField] private string m_SortingLayerName = "Default";
        [SerializeField] private int m_SortingOrder;
        private bool m_MaterialInstanced;

        public bool enabled
        {
            get { return m_Enabled; }
            set { m_Enabled = value; }
        }

        /// <summary>The renderer's own copy of its first material, made on first access (as Unity does).</summary>
        public Material material
        {
            get
            {
                if (!m_MaterialInstanced)
                {
                    if (m_Materials == null || m_Materials.Length == 0)
                    {
                        m_Materials = new Material[1];
                    }
                    m_Materials[0] = m_Materials[0] != null ? new Material(m_Materials[0]) : new Material();
                    m_MaterialInstanced = true;
                }
                return m_Materials[0];
            }
            set
            {
                if (m_Materials == null || m_Materials.Length == 0)
                {
                    m_Materials = new Material[1];
                }
                m_Materials[0] = value;
                m_MaterialInstanced = true;
            }
        }

        public string sortingLayerName
        {
            get { return m_SortingLayerName; }
            set { m_SortingLayerName = value; }
        }

        public int sortingOrder
        {
            get { return m_SortingOrder; }
            set { m_SortingOrder = value; }
        }
    }

    public partial class MeshRenderer : Renderer
    {
    }

    public partial class MeshFilter : Component
    {
    }

    public partial class Mesh : Object
    {
    }

    public partial class Sprite : Object
    {
    }

    /// <summary>Shader properties are kept by name; colour "_Color" is the main colour.</summary>
    public partial class Material : Object
    {
        private readonly Dictionary<string, float> m_Floats = new Dictionary<string, float>();
        private readonly Dictionary<string, Color> m_Colors = new Dictionary<string, Color>();
        private readonly Dictionary<string, Vector4> m_Vectors = new Dictionary<string, Vector4>();
        [SerializeField] private int m_CustomRenderQueue = -1;

        public Material()
        {
            m_Colors["_Color"] = Color.white;
        }

        public Material(Material source)
        {
            name = source.name;
            m_CustomRenderQueue = source.m_CustomRenderQueue;
            m_Floats = new Dictionary<string, float>(source.m_Floats);
            m_Colors = new Dictionary<string, Color>(source.m_Colors);
            m_Vectors = new Dictionary<string, Vector4>(source.m_Vectors);
        }

        public Color color
        {
            get { return GetColor("_Color"); }
            set { SetColor("_Color", value); }
        }

        public int renderQueue
        {
            // Without a custom queue this stub returns a fixed 2000, whereas Unity returns the
            // render queue of the material's shader.
            get { return m_CustomRenderQueue < 0 ? 2000 : m_CustomRenderQueue; }
            set { m_CustomRenderQueue = value; }
        }

        public void SetFloat(string name, float value) => m_Floats[name] = value;
        public void SetColor(string name, Color value) => m_Colors[name] = value;
        public Color GetColor(string name) => m_Colors.TryGetValue(name, out Color l_Value) ? l_Value : new Color(0f, 0f, 0f, 0f);
        public void SetVector(string name, Vector4 value) => m_Vectors[name] = value;
    }
}
