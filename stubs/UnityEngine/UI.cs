// Stand-in for the Unity engine: uGUI (UnityEngine.UI Graphic/Text/Image/ScrollRect, EventSystems.UIBehaviour)
// and TextAnchor. Nothing is drawn; the host's "screen" command prints the Text components.
using System;

namespace UnityEngine
{
    public enum TextAnchor
    {
        UpperLeft = 0, UpperCenter = 1, UpperRight = 2,
        MiddleLeft = 3, MiddleCenter = 4, MiddleRight = 5,
        LowerLeft = 6, LowerCenter = 7, LowerRight = 8
    }
}

namespace UnityEngine.EventSystems
{
    public abstract partial class UIBehaviour : MonoBehaviour
    {
    }
}

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public abstract partial class Graphic : UnityEngine.EventSystems.UIBehaviour
    {
        [SerializeField]
        internal Color m_Color = Color.white;

        public Color color
        {
            get { return m_Color; }
            set { m_Color = value; }
        }
    }

    public abstract partial class MaskableGraphic : Graphic
    {
    }

    public partial class Text : MaskableGraphic
    {
        [SerializeField]
        internal string m_Text = "";
        [SerializeField]
        internal int m_FontSize = 14;
        [SerializeField]
        internal TextAnchor m_Alignment;
        [SerializeField]
        internal bool m_BestFit;
        [SerializeField]
        internal int m_MinSize = 10;
        [SerializeField]
        internal int m_MaxSize = 40;

        public string text
        {
            get { return m_Text; }
            set { m_Text = value ?? ""; }
        }

        public int fontSize { get { return m_FontSize; } set { m_FontSize = value; } }
        public TextAnchor alignment { get { return m_Alignment; } set { m_Alignment = value; } }
        public bool resizeTextForBestFit { get { return m_BestFit; } set { m_BestFit = value; } }
        public int resizeTextMinSize { get { return m_MinSize; } set { m_MinSize = value; } }
        public int resizeTextMaxSize { get { return m_MaxSize; } set { m_MaxSize = value; } }

        /// <summary>A plain estimate: half the font size per character of the longest line.</summary>
        public float preferredWidth
        {
            get
            {
                int longest = 0;
                foreach (string line in m_Text.Split('\n'))
                    longest = Math.Max(longest, line.Length);
                return longest * m_FontSize * 0.5f;
            }
        }

        public float preferredHeight
        {
            // This is an estimate, not a measurement: line count times font size times 1.2,
            // ignoring best fit. Unity lays the text out with its font, so its heights differ.
            get { return m_Text.Split('\n').Length * m_FontSize * 1.2f; }
        }
    }

    public partial class Image : MaskableGraphic
    {
        [SerializeField]
        internal Sprite m_Sprite;

        public Sprite sprite
        {
            get { return m_Sprite; }
            set { m_Sprite = value; }
        }
    }

    public partial class ScrollRect : UnityEngine.EventSystems.UIBehaviour
    {
        [SerializeField]
        internal RectTransform m_Content;
        [SerializeField]
        internal float m_VerticalNormalizedPosition = 1f;

        public RectTransform content
        {
            get { return m_Content; }
            set { m_Content = value; }
        }

        public float verticalNormalizedPosition
        {
            // This stub keeps a plain clamped number that nothing reads back from the content,
            // while Unity computes this value from the content's position in the viewport and
            // moves the content when it is set.
            get { return m_VerticalNormalizedPosition; }
            set { m_VerticalNormalizedPosition = Mathf.Clamp01(value); }
        }
    }
}
