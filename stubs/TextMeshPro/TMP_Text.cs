// Stand-in for TextMeshPro's text components: plain text state and an estimated layout (characters, lines, pages, links, sizes).
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    /// <summary>
    /// Holds nine of TextMeshPro's alignment options, with TextMeshPro's values; its other
    /// alignments are absent.
    /// </summary>
    public enum TextAlignmentOptions
    {
        TopLeft = 257, Top = 258, TopRight = 260,
        Left = 513, Center = 514, Right = 516,
        BottomLeft = 1025, Bottom = 1026, BottomRight = 1028,
    }

    /// <summary>
    /// A text graphic. No glyphs are drawn: layout is estimated from the font size (a character is
    /// fontSize × 0.5 wide, a line fontSize × 1.2 high) inside the RectTransform's rect less the margins.
    /// </summary>
    public class TMP_Text : MaskableGraphic
    {
        internal const float CharWidthFactor = 0.5f, LineHeightFactor = 1.2f;

        [SerializeField] private string m_text = "";
        [SerializeField] private TMP_FontAsset m_fontAsset;
        [SerializeField] private Material m_sharedMaterial;
        [SerializeField] private float m_fontSize = 36f;
        [SerializeField] private bool m_enableWordWrapping = true;
        [SerializeField] private Vector4 m_margin;
        [SerializeField] private int m_pageToDisplay = 1;
        [SerializeField] private int m_maxVisibleCharacters = 99999;
        private Material m_fontMaterial;
        [NonSerialized] private TMP_TextInfo m_textInfo;
        [NonSerialized] private string m_layoutKey;

        public virtual string text { get => m_text; set => m_text = value ?? ""; }

        public TMP_FontAsset font
        {
            get => m_fontAsset;
            set { m_fontAsset = value; m_sharedMaterial = value != null ? value.material : null; m_fontMaterial = null; }
        }

        /// <summary>The material shared with the font asset (or the one set).</summary>
        public Material fontSharedMaterial
        {
            get => m_sharedMaterial != null ? m_sharedMaterial : m_fontAsset != null ? m_fontAsset.material : null;
            set { m_sharedMaterial = value; m_fontMaterial = null; }
        }

        /// <summary>This text's own material: an instance of the shared one, made on first use.</summary>
        public Material fontMaterial
        {
            get
            {
                if (m_fontMaterial == null && fontSharedMaterial != null)
                    m_sharedMaterial = m_fontMaterial = new Material(fontSharedMaterial);
                return m_fontMaterial;
            }
            set { m_sharedMaterial = m_fontMaterial = value; }
        }

        public float fontSize { get => m_fontSize; set => m_fontSize = value; }
        /// <summary>
        /// Only stored. CharacterBox places every line from the rect's top left whatever the
        /// alignment, while TextMeshPro positions lines by it.
        /// </summary>
        public TextAlignmentOptions alignment { get; set; }
        public bool enableWordWrapping { get => m_enableWordWrapping; set => m_enableWordWrapping = value; }
        /// <summary>Left, top, right, bottom.</summary>
        public Vector4 margin { get => m_margin; set => m_margin = value; }
        /// <summary>1-based page shown when the text overflows into pages.</summary>
        public int pageToDisplay { get => m_pageToDisplay; set => m_pageToDisplay = value; }
        /// <summary>
        /// Only stored. Layout lays out and reports every character, while TextMeshPro hides the
        /// characters past this count.
        /// </summary>
        public int maxVisibleCharacters { get => m_maxVisibleCharacters; set => m_maxVisibleCharacters = value; }

        /// <summary>Layout of the current text; recomputed when the text, size, wrapping, margins or rect change.</summary>
        public TMP_TextInfo textInfo
        {
            get
            {
                string key = LayoutKey();
                // Each read lays the text out again when the key has changed. TextMeshPro's
                // textInfo keeps the layout of the last mesh update until the text is rebuilt or
                // ForceMeshUpdate is called.
                if (m_textInfo == null || key != m_layoutKey) { m_layoutKey = key; m_textInfo = Layout(m_text, true); }
                return m_textInfo;
            }
        }

        /// <summary>Width of the longest line without wrapping, plus the side margins.</summary>
        public float preferredWidth => GetPreferredValues(m_text).x;
        /// <summary>Height of the lines as wrapped in the current width, plus the top and bottom margins.</summary>
        public float preferredHeight => Layout(m_text, true).lineCount * LineHeight + m_margin.y + m_margin.w;

        public virtual void ForceMeshUpdate(bool ignoreActiveState = false, bool forceTextReparsing = false)
        {
            m_layoutKey = LayoutKey();
            m_textInfo = Layout(m_text, true);
        }

        /// <summary>
        /// Empty here; TextMeshPro recomputes the mesh padding from the material.
        /// </summary>
        public virtual void UpdateMeshPadding() { }

        public TMP_TextInfo GetTextInfo(string text) => Layout(text ?? "", true);

        /// <summary>Size of <paramref name="text"/> unconstrained: lines break only at line feeds.</summary>
        public Vector2 GetPreferredValues(string text)
        {
            var info = Layout(text ?? "", false);
            float width = 0f;
            int lineLength = 0;
            for (int i = 0; i < info.characterCount; i++)
            {
                if (info.characterInfo[i].character == '\n') lineLength = 0;
                else width = Math.Max(width, ++lineLength * CharWidth);
            }
            return new Vector2(width + m_margin.x + m_margin.z, info.lineCount * LineHeight + m_margin.y + m_margin.w);
        }

        internal float CharWidth => m_fontSize * CharWidthFactor;
        internal float LineHeight => m_fontSize * LineHeightFactor;

        private Rect LayoutRect
        {
            get { var rt = rectTransform; return rt != null ? rt.rect : default; }
        }

        private string LayoutKey()
        {
            Rect r = LayoutRect;
            return string.Concat(m_text, "\u0001", m_fontSize.ToString(), "|", m_enableWordWrapping ? "w" : "", "|",
                m_margin.ToString(), "|", r.width.ToString(), "|", r.height.ToString());
        }

        /// <summary>Strips rich-text tags, then lays the characters out in lines (greedy word wrap) and pages.</summary>
        private TMP_TextInfo Layout(string source, bool wrap)
        {
            var info = new TMP_TextInfo();
            var chars = new List<TMP_CharacterInfo>();
            var links = new List<TMP_LinkInfo>();
            int openLink = -1;
            for (int i = 0; i < source.Length; i++)
            {
                char c = source[i];
                // Every tag TryReadTag accepts is dropped from the characters, known or not, and
                // only link, /link and br have an effect. TextMeshPro strips only the tags it
                // recognizes and shows other tags as text.
                if (c == '<' && TryReadTag(source, i, out string tag, out int end))
                {
                    string lower = tag.ToLowerInvariant();
                    if (lower.StartsWith("link"))
                    {
                        string id = tag.Length > 5 && tag[4] == '=' ? tag.Substring(5).Trim('"', '\'') : "";
                        links.Add(new TMP_LinkInfo { textComponent = this, linkId = id, linkTextfirstCharacterIndex = chars.Count });
                        openLink = links.Count - 1;
                    }
                    else if (lower == "/link" && openLink >= 0)
                    {
                        var l = links[openLink];
                        l.linkTextLength = chars.Count - l.linkTextfirstCharacterIndex;
                        links[openLink] = l;
                        openLink = -1;
                    }
                    else if (lower == "br") chars.Add(new TMP_CharacterInfo { character = '\n', index = i });
                    i = end;
                    continue;
                }
                chars.Add(new TMP_CharacterInfo { character = c, index = i });
            }
            if (openLink >= 0)
            {
                var l = links[openLink];
                l.linkTextLength = chars.Count - l.linkTextfirstCharacterIndex;
                links[openLink] = l;
            }

            Rect rect = LayoutRect;
            float usableWidth = rect.width - m_margin.x - m_margin.z;
            int perLine = wrap && m_enableWordWrapping && usableWidth > 0 ? Math.Max(1, (int)(usableWidth / CharWidth)) : int.MaxValue;
            int line = 0, col = 0, lastSpace = -1;
            for (int k = 0; k < chars.Count; k++)
            {
                var ch = chars[k];
                if (ch.character == '\n')
                {
                    Place(chars, k, line, col);
                    line++; col = 0; lastSpace = -1;
                    continue;
                }
                if (col >= perLine && !char.IsWhiteSpace(ch.character))
                {
                    line++; col = 0;
                    if (lastSpace >= 0)
                        for (int m = lastSpace + 1; m < k; m++) Place(chars, m, line, col++);
                    lastSpace = -1;
                }
                Place(chars, k, line, col++);
                if (char.IsWhiteSpace(ch.character)) lastSpace = k;
            }
            int lineCount = chars.Count == 0 ? 0 : line + 1;

            float usableHeight = rect.height - m_margin.y - m_margin.w;
            int linesPerPage = wrap && usableHeight > 0 ? Math.Max(1, (int)(usableHeight / LineHeight)) : int.MaxValue;
            int pageCount = lineCount == 0 ? 1 : (lineCount - 1) / linesPerPage + 1;
            var pages = new TMP_PageInfo[pageCount];
            for (int p = 0; p < pageCount; p++) pages[p].firstCharacterIndex = -1;
            for (int k = 0; k < chars.Count; k++)
            {
                var ch = chars[k];
                ch.pageNumber = ch.lineNumber / linesPerPage;
                chars[k] = ch;
                ref var page = ref pages[ch.pageNumber];
                if (page.firstCharacterIndex < 0) page.firstCharacterIndex = k;
                page.lastCharacterIndex = k;
            }
            for (int p = 0; p < pageCount; p++) if (pages[p].firstCharacterIndex < 0) pages[p].firstCharacterIndex = 0;

            info.textComponent = this;
            info.characterCount = chars.Count;
            info.characterInfo = chars.ToArray();
            info.lineCount = lineCount;
            info.linkCount = links.Count;
            info.linkInfo = links.ToArray();
            info.pageCount = pageCount;
            info.pageInfo = pages;
            return info;
        }

        private static void Place(List<TMP_CharacterInfo> chars, int k, int line, int col)
        {
            var c = chars[k];
            c.lineNumber = line;
            c.column = col;
            chars[k] = c;
        }

        // A tag is "<" + a letter, '/', '#' or '?' + anything but '<' or a line break + ">".
        internal static bool TryReadTag(string s, int start, out string tag, out int end)
        {
            tag = null;
            end = start;
            if (start + 1 >= s.Length) return false;
            char first = s[start + 1];
            if (!char.IsLetter(first) && first != '/' && first != '#' && first != '?') return false;
            for (int j = start + 1; j < s.Length; j++)
            {
                char c = s[j];
                if (c == '<' || c == '\n') return false;
                if (c == '>') { tag = s.Substring(start + 1, j - start - 1); end = j; return true; }
            }
            return false;
        }

        /// <summary>Local-space box of a character, from its line and column.</summary>
        internal Rect CharacterBox(in TMP_CharacterInfo c)
        {
            Rect r = LayoutRect;
            float x = r.xMin + m_margin.x + c.column * CharWidth;
            float yTop = r.yMax - m_margin.y - c.lineNumber * LineHeight;
            return new Rect(x, yTop - LineHeight, CharWidth, LineHeight);
        }
    }

    public class TextMeshProUGUI : TMP_Text { }

    public class TMP_TextInfo
    {
        public TMP_Text textComponent;
        public int characterCount;
        public TMP_CharacterInfo[] characterInfo = Array.Empty<TMP_CharacterInfo>();
        public int lineCount;
        public int linkCount;
        public TMP_LinkInfo[] linkInfo = Array.Empty<TMP_LinkInfo>();
        public int pageCount;
        public TMP_PageInfo[] pageInfo = Array.Empty<TMP_PageInfo>();
    }

    public struct TMP_CharacterInfo
    {
        public char character;
        /// <summary>Index of the character in the source text (tags included).</summary>
        public int index;
        public int lineNumber;
        public int pageNumber;
        internal int column;
    }

    public struct TMP_LinkInfo
    {
        public TMP_Text textComponent;
        public int linkTextfirstCharacterIndex;
        public int linkTextLength;
        internal string linkId;

        public string GetLinkID() => linkId ?? "";

        public string GetLinkText()
        {
            var info = textComponent.textInfo;
            var chars = new char[Math.Max(0, linkTextLength)];
            for (int i = 0; i < chars.Length && linkTextfirstCharacterIndex + i < info.characterCount; i++)
                chars[i] = info.characterInfo[linkTextfirstCharacterIndex + i].character;
            return new string(chars);
        }
    }

    public struct TMP_PageInfo
    {
        public int firstCharacterIndex;
        public int lastCharacterIndex;
    }

    public static class TMP_TextUtilities
    {
        /// <summary>
        /// Index in textInfo.linkInfo of the link under <paramref name="position"/>, or -1. The point is taken as
        /// world space (a screen-space overlay canvas); the camera is not used.
        /// </summary>
        public static int FindIntersectingLink(TMP_Text text, Vector3 position, Camera camera)
        {
            var info = text.textInfo;
            Vector3 local = text.rectTransform.InverseTransformPoint(position);
            for (int l = 0; l < info.linkCount; l++)
            {
                var link = info.linkInfo[l];
                for (int i = link.linkTextfirstCharacterIndex; i < link.linkTextfirstCharacterIndex + link.linkTextLength && i < info.characterCount; i++)
                    if (text.CharacterBox(info.characterInfo[i]).Contains(new Vector2(local.x, local.y))) return l;
            }
            return -1;
        }
    }
}
