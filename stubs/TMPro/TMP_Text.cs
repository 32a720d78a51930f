// Stand-in for TextMesh Pro's text components (TMPro): they hold their text, colour and style so that they can be read
// back. Nothing is drawn.
using System;
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    [Flags]
    public enum FontStyles { Normal = 0, Bold = 1, Italic = 2, Underline = 4, LowerCase = 8, UpperCase = 16, SmallCaps = 32, Strikethrough = 64, Superscript = 128, Subscript = 256, Highlight = 512 }

    public abstract class TMP_Text : MaskableGraphic
    {
        [SerializeField] protected string m_text = "";
        [SerializeField] protected FontStyles m_fontStyle;

        public virtual string text
        {
            get => m_text;
            set { m_text = value ?? ""; SetVerticesDirty(); }
        }

        public void SetText(string sourceText) => text = sourceText;

        public FontStyles fontStyle { get => m_fontStyle; set => m_fontStyle = value; }

        public float alpha
        {
            get => color.a;
            set { var c = color; c.a = value; color = c; }
        }
    }

    public class TextMeshProUGUI : TMP_Text { }

    public class TextMeshPro : TMP_Text { }
}
