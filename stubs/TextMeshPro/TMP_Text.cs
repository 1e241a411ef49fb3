// Stand-in for TextMeshPro's TMP_Text, written from this project's calls: holds its text and style, measures it simply.
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    // Nothing is drawn. The measures take every character as wide as half the font size and every line as high
    // as 1.2 times the font size; the text wraps at spaces to the width of its rect when that width is positive.
    public abstract class TMP_Text : MaskableGraphic
    {
        private const float CharacterWidthPerFontSize = 0.5f;
        private const float LineHeightPerFontSize = 1.2f;

        [SerializeField] protected string m_text = string.Empty;
        [SerializeField] protected float m_fontSize = 36f;
        [SerializeField] protected FontStyles m_fontStyle = FontStyles.Normal;
        [SerializeField] protected bool m_isRichText = true;
        [SerializeField] protected Material m_sharedMaterial;

        private Material m_fontMaterialInstance;
        private readonly TMP_TextInfo m_textInfo = new TMP_TextInfo();
        private float m_preferredWidth;
        private float m_preferredHeight;
        private bool m_isTextTruncated;

        public virtual string text
        {
            get { return m_text; }
            set
            {
                string newText = value ?? string.Empty;
                if (m_text == newText)
                    return;
                m_text = newText;
                SetVerticesDirty();
            }
        }

        public void SetText(string sourceText)
        {
            text = sourceText;
        }

        public float alpha
        {
            get { return color.a; }
            set
            {
                Color c = color;
                c.a = value;
                color = c;
            }
        }

        public float fontSize
        {
            get { return m_fontSize; }
            set
            {
                if (m_fontSize == value)
                    return;
                m_fontSize = value;
                SetVerticesDirty();
            }
        }

        public FontStyles fontStyle
        {
            get { return m_fontStyle; }
            set
            {
                if (m_fontStyle == value)
                    return;
                m_fontStyle = value;
                SetVerticesDirty();
            }
        }

        public bool richText
        {
            get { return m_isRichText; }
            set
            {
                if (m_isRichText == value)
                    return;
                m_isRichText = value;
                SetVerticesDirty();
            }
        }

        // The material the text is drawn with, shared with the other texts of the same font.
        public Material fontSharedMaterial
        {
            get
            {
                if (m_sharedMaterial == null)
                    m_sharedMaterial = material;
                return m_sharedMaterial;
            }
            set
            {
                m_sharedMaterial = value;
                m_fontMaterialInstance = null;
                SetMaterialDirty();
            }
        }

        // This text's own copy of the shared material, made on first use: changing it changes this text only.
        public Material fontMaterial
        {
            get
            {
                if (m_fontMaterialInstance == null)
                {
                    m_fontMaterialInstance = new Material(fontSharedMaterial);
                    SetMaterialDirty();
                }
                return m_fontMaterialInstance;
            }
        }

        public float preferredWidth
        {
            get
            {
                UpdateLayout();
                return m_preferredWidth;
            }
        }

        public float preferredHeight
        {
            get
            {
                UpdateLayout();
                return m_preferredHeight;
            }
        }

        // Whether the text needs more height than its rect has.
        public bool isTextTruncated
        {
            get
            {
                UpdateLayout();
                return m_isTextTruncated;
            }
        }

        public TMP_TextInfo textInfo
        {
            get
            {
                UpdateLayout();
                return m_textInfo;
            }
        }

        public void ForceMeshUpdate()
        {
            UpdateLayout();
        }

        // The text as shown: tags removed when rich text is on, the case of the style applied.
        private string ShownText()
        {
            string shown = m_text ?? string.Empty;
            if (m_isRichText)
            {
                var builder = new StringBuilder(shown.Length);
                bool inTag = false;
                foreach (char c in shown)
                {
                    if (c == '<' && !inTag)
                        inTag = true;
                    else if (c == '>' && inTag)
                        inTag = false;
                    else if (!inTag)
                        builder.Append(c);
                }
                shown = builder.ToString();
            }
            if ((m_fontStyle & FontStyles.UpperCase) != 0)
                shown = shown.ToUpperInvariant();
            else if ((m_fontStyle & FontStyles.LowerCase) != 0)
                shown = shown.ToLowerInvariant();
            return shown;
        }

        // Measures the text in its rect as it is now.
        private void UpdateLayout()
        {
            RectTransform rt = rectTransform;
            float rectWidth = rt != null ? rt.rect.width : 0f;
            float rectHeight = rt != null ? rt.rect.height : 0f;

            string shown = ShownText();
            float characterWidth = m_fontSize * CharacterWidthPerFontSize;
            float lineHeight = m_fontSize * LineHeightPerFontSize;

            int characters = 0;
            int longestLine = 0;
            var lines = new List<int>();
            foreach (string paragraph in shown.Replace("\r", string.Empty).Split('\n'))
            {
                characters += paragraph.Length;
                longestLine = Mathf.Max(longestLine, paragraph.Length);
                WrapParagraph(paragraph, rectWidth > 0f ? Mathf.Max(1, Mathf.FloorToInt(rectWidth / characterWidth)) : int.MaxValue, lines);
            }
            if (shown.Length == 0)
                lines.Clear();

            m_textInfo.characterCount = characters;
            m_textInfo.lineCount = lines.Count;
            m_preferredWidth = longestLine * characterWidth;
            m_preferredHeight = lines.Count * lineHeight;
            m_isTextTruncated = rectHeight > 0f && m_preferredHeight > rectHeight + 0.001f;
        }

        // Adds the lengths of the lines the paragraph takes, cut at spaces (or mid-word when a word is too long).
        private static void WrapParagraph(string paragraph, int maxCharacters, List<int> lines)
        {
            int lineLength = 0;
            foreach (string word in paragraph.Split(' '))
            {
                int length = word.Length;
                if (lineLength > 0 && lineLength + 1 + length > maxCharacters)
                {
                    lines.Add(lineLength);
                    lineLength = 0;
                }
                lineLength += lineLength > 0 ? 1 + length : length;
                while (lineLength > maxCharacters)
                {
                    lines.Add(maxCharacters);
                    lineLength -= maxCharacters;
                }
            }
            lines.Add(lineLength);
        }
    }
}
