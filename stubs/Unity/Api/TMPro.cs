// Stand-in for TextMesh Pro (TMP_Text, TextMeshProUGUI, VertexGradient): state only; a text is printed as it shows or changes, like UI Text.
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    [System.Serializable]
    public partial struct VertexGradient
    {
        public Color topLeft;
        public Color topRight;
        public Color bottomLeft;
        public Color bottomRight;

        public VertexGradient(Color color0, Color color1, Color color2, Color color3)
        {
            topLeft = color0;
            topRight = color1;
            bottomLeft = color2;
            bottomRight = color3;
        }
    }

    public abstract partial class TMP_Text : MaskableGraphic
    {
        [SerializeField] protected string m_text = "";
        [SerializeField] protected VertexGradient m_fontColorGradient;

        public virtual string text
        {
            get { return m_text; }
            set
            {
                string l_Value = value ?? "";
                if (l_Value != m_text)
                {
                    m_text = l_Value;
                    // Only a changed text is printed, and nothing is drawn in this stub; TextMesh
                    // Pro instead marks the text for a mesh rebuild.
                    UnityHost.PrintText(this, l_Value);
                }
            }
        }

        internal override string ScreenText => m_text;

        public VertexGradient colorGradient
        {
            get { return m_fontColorGradient; }
            set { m_fontColorGradient = value; }
        }
    }

    public partial class TextMeshProUGUI : TMP_Text
    {
    }
}
