// Stand-in for TextMesh Pro's text: text and style held as state; links parsed from <link> tags and hit-tested with an approximate fixed-advance layout.
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public enum TextAlignmentOptions { TopLeft = 257, Left = 513, Center = 514, BottomRight = 1028, MidlineLeft = 4097 }
    [Flags] public enum FontStyles { Normal = 0, Bold = 1 }
    public enum TextWrappingModes { NoWrap = 0, Normal = 1 }

    public class TMP_FontAsset : ScriptableObject { }

    public static class TMP_Settings
    {
        static TMP_FontAsset s_Default;
        /// <summary>
        /// TextMesh Pro reads its default font from its settings asset; this stub creates one empty
        /// font asset on first read.
        /// </summary>
        public static TMP_FontAsset defaultFontAsset => s_Default ??= new TMP_FontAsset { name = "LiberationSans SDF" };
    }

    public abstract class TMP_Text : MaskableGraphic
    {
        public string text { get; set; } = "";
        public float fontSize { get; set; } = 36f;
        public TextAlignmentOptions alignment { get; set; } = TextAlignmentOptions.TopLeft;
        public FontStyles fontStyle { get; set; } = FontStyles.Normal;
        public TextWrappingModes textWrappingMode { get; set; } = TextWrappingModes.Normal;
        public bool enableAutoSizing { get; set; }
        public float fontSizeMin { get; set; } = 18f;
        public float fontSizeMax { get; set; } = 72f;
        public TMP_FontAsset font { get; set; } = TMP_Settings.defaultFontAsset;
        public Material fontSharedMaterial { get; set; }
        /// <summary>
        /// Each read parses the current text anew and keeps only its links, whereas TextMesh Pro
        /// fills textInfo when it builds the text mesh.
        /// </summary>
        public TMP_TextInfo textInfo => new TMP_TextInfo(text);

        // The characters shown (rich-text tags removed) and the links among them.
        internal static string Parse(string s, List<TMP_LinkInfo> links)
        {
            var shown = new StringBuilder();
            int open = -1;
            string id = null;
            for (int i = 0; s != null && i < s.Length; i++)
            {
                // Anything from '<' to the next '>' is removed as a tag, even a tag TextMesh Pro
                // does not know and would show as text.
                int end = s[i] == '<' ? s.IndexOf('>', i) : -1;
                if (end < 0) { shown.Append(s[i]); continue; }
                string tag = s.Substring(i + 1, end - i - 1);
                if (tag.StartsWith("link=")) { id = tag.Substring(5).Trim('"', '\''); open = shown.Length; }
                else if (tag == "/link" && open >= 0) { links?.Add(new TMP_LinkInfo(id, shown.ToString(open, shown.Length - open), open)); open = -1; }
                i = end;
            }
            return shown.ToString();
        }
    }

    public class TextMeshProUGUI : TMP_Text { }

    public class TMP_TextInfo
    {
        public TMP_LinkInfo[] linkInfo;

        internal TMP_TextInfo(string text)
        {
            var links = new List<TMP_LinkInfo>();
            TMP_Text.Parse(text, links);
            linkInfo = links.ToArray();
        }
    }

    public struct TMP_LinkInfo
    {
        readonly string id, linkText;
        internal readonly int firstCharacter;

        internal TMP_LinkInfo(string id, string linkText, int firstCharacter) { this.id = id; this.linkText = linkText; this.firstCharacter = firstCharacter; }
        public string GetLinkID() => id;
        public string GetLinkText() => linkText;
        internal bool Covers(int character) => character >= firstCharacter && character < firstCharacter + linkText.Length;
    }

    public static class TMP_TextUtilities
    {
        // The index of the link whose characters lie under the screen point, or -1. Glyphs are laid out from the top left of
        // the rect with an advance of half the font size and lines of 1.2 times it, wrapping at the rect's width.
        public static int FindIntersectingLink(TMP_Text text, Vector3 position, Camera camera)
        {
            RectTransform rt = text.rectTransform;
            if (!RectTransformUtility.ScreenPointToLocalPointInRectangle(rt, position, camera, out Vector2 local)) return -1;
            var links = new List<TMP_LinkInfo>();
            string shown = TMP_Text.Parse(text.text, links);
            Rect r = rt.rect;
            float advance = text.fontSize * 0.5f, lineHeight = text.fontSize * 1.2f, x = 0f;
            int line = 0, hit = -1;
            for (int i = 0; i < shown.Length && hit < 0; i++)
            {
                if (shown[i] == '\n') { line++; x = 0f; continue; }
                if (text.textWrappingMode != TextWrappingModes.NoWrap && x > 0f && x + advance > r.width) { line++; x = 0f; }
                float left = r.xMin + x, top = r.yMax - line * lineHeight;
                if (local.x >= left && local.x < left + advance && local.y <= top && local.y > top - lineHeight) hit = i;
                x += advance;
            }
            return hit < 0 ? -1 : links.FindIndex(l => l.Covers(hit));
        }
    }
}
