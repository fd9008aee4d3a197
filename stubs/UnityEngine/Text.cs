// Stand-in for the Unity engine (not Unity): uGUI Text and TextMeshPro text with a plain line layout:
// lines break at '\n' and wrap at words to the RectTransform's sizeDelta.x in characters (0: no wrap).
using System.Collections.Generic;
using UnityEngine;

namespace UnityEngine
{
    /// <summary>
    /// Works out the line starts for both text types with one character-count layout. LineStarts
    /// drops rich-text tags for TMP but not for uGUI Text, breaks at newlines, and wraps after the
    /// last space, or mid-word when the line has no space.
    /// </summary>
    internal static class TextLayout
    {
        // The index where each line starts; with skipTags, rich-text tags take no room and are not counted.
        internal static List<int> LineStarts(string text, Transform transform, bool skipTags)
        {
            RectTransform rectTransform = transform as RectTransform;
            int width = null != (object)rectTransform ? (int)rectTransform.sizeDelta.x : 0;

            List<char> chars = new List<char>();
            for (int i = 0; i < text.Length; ++i)
            {
                int tagEnd = text[i] == '<' && skipTags ? text.IndexOf('>', i) : -1;
                if (tagEnd > 0)
                {
                    i = tagEnd;
                    continue;
                }
                chars.Add(text[i]);
            }

            List<int> starts = new List<int>();
            starts.Add(0);
            int lineStart = 0;
            int lastSpace = -1;
            for (int k = 0; k < chars.Count; ++k)
            {
                if (chars[k] == '\n')
                {
                    lineStart = k + 1;
                    lastSpace = -1;
                    starts.Add(lineStart);
                }
                else if (chars[k] == ' ')
                {
                    lastSpace = k;
                }
                else if (width > 0 && k - lineStart >= width)
                {
                    lineStart = lastSpace >= lineStart ? lastSpace + 1 : k;
                    lastSpace = -1;
                    starts.Add(lineStart);
                }
            }
            return starts;
        }
    }
}

namespace UnityEngine.UI
{
    public class Text : Behaviour
    {
        public string text = string.Empty;
        public Color color = Color.white;

        public TextGenerator cachedTextGeneratorForLayout
        {
            get { return new TextGenerator(this); }
        }
    }

    public class TextGenerator
    {
        private Text m_Text;

        internal TextGenerator(Text text)
        {
            m_Text = text;
        }

        public void GetLines(List<UILineInfo> lines)
        {
            lines.Clear();
            foreach (int start in TextLayout.LineStarts(m_Text.text, m_Text.transform, false))
            {
                UILineInfo line = new UILineInfo();
                line.startCharIdx = start;
                lines.Add(line);
            }
        }
    }

    /// <summary>
    /// Carries only the start index, unlike Unity's UILineInfo, which also has height, topY and
    /// leading.
    /// </summary>
    public struct UILineInfo
    {
        public int startCharIdx;
    }

    public class ContentSizeFitter : Behaviour
    {
    }

    public class HorizontalLayoutGroup : Behaviour
    {
    }
}

namespace TMPro
{
    public class TMP_Text : Behaviour
    {
        public string text = string.Empty;
        public Color color = Color.white;

        private TMP_TextInfo m_TextInfo = new TMP_TextInfo();

        public TMP_TextInfo textInfo
        {
            get { return m_TextInfo; }
        }

        public void ForceMeshUpdate()
        {
            List<int> starts = TextLayout.LineStarts(text, transform, true);
            m_TextInfo.lineCount = starts.Count;
            m_TextInfo.lineInfo = new TMP_LineInfo[starts.Count];
            for (int i = 0; i < starts.Count; ++i)
            {
                m_TextInfo.lineInfo[i].firstCharacterIndex = starts[i];
            }
        }
    }

    public class TMP_TextInfo
    {
        public TMP_LineInfo[] lineInfo = new TMP_LineInfo[0];
        public int lineCount;
    }

    public struct TMP_LineInfo
    {
        public int firstCharacterIndex;
    }
}
