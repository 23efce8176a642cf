// Stand-in for UnityEngine.UI (Graphic, MaskableGraphic, Image, Text, Selectable, Button, Toggle): state only; a Text is printed when it shows and on each change while shown, Button clicks run their wired calls.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public abstract partial class Graphic : UIBehaviour
    {
        [SerializeField] private Color m_Color = Color.white;

        public virtual Color color
        {
            get { return m_Color; }
            set { m_Color = value; }
        }

        public RectTransform rectTransform => transform as RectTransform;

        /// <summary>The text on screen (Text, TMP_Text), printed when it becomes visible unless blank; null for other graphics.</summary>
        internal virtual string ScreenText => null;

        private void OnEnable()
        {
            if (!string.IsNullOrEmpty(ScreenText))
            {
                UnityHost.PrintText(this, ScreenText);
            }
        }
    }

    public abstract partial class MaskableGraphic : Graphic
    {
    }

    public partial class Image : MaskableGraphic
    {
        [SerializeField] private Sprite m_Sprite;
        [SerializeField] private float m_FillAmount = 1f;

        public Sprite sprite
        {
            get { return m_Sprite; }
            set { m_Sprite = value; }
        }

        public float fillAmount
        {
            get { return m_FillAmount; }
            set { m_FillAmount = Mathf.Clamp01(value); }
        }
    }

    /// <summary>Each change of the text is shown on the "screen" through UnityHost.PrintText.</summary>
    public partial class Text : MaskableGraphic
    {
        [SerializeField] private string m_Text = "";

        public virtual string text
        {
            get { return m_Text; }
            set
            {
                string l_Value = value ?? "";
                if (l_Value != m_Text)
                {
                    m_Text = l_Value;
                    UnityHost.PrintText(this, l_Value);
                }
            }
        }

        internal override string ScreenText => m_Text;
    }

    public partial class Selectable : UIBehaviour
    {
        [SerializeField] private bool m_Interactable = true;

        public bool interactable
        {
            get { return m_Interactable; }
            set { m_Interactable = value; }
        }

        /// <summary>Makes this the EventSystem's selected object (nothing when there is no EventSystem).</summary>
        public virtual void Select()
        {
            if (EventSystem.current != null)
            {
                EventSystem.current.SetSelectedGameObject(gameObject);
            }
        }
    }

    /// <summary>A click (ExecuteEvents' pointer click) on an interactable button runs the calls wired to it in the data.</summary>
    public partial class Button : Selectable, IPointerClickHandler
    {
        [SerializeField] private Events.UnityEvent m_OnClick = new Events.UnityEvent();

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (interactable)
            {
                m_OnClick.Invoke();
            }
        }
    }

    public partial class Toggle : Selectable
    {
    }
}
