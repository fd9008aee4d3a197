/*
 * Runs the same character reveal on a TextMeshPro text. All text and color access goes to
 * TMP_Text, and line starts come from TMP's text info, measured without tags, so tags are stripped
 * before breaks are inserted.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class ScrollingTextPro : ScrollingText
{
    /// <summary>
    /// Hides the base GetText. Every base method that calls it is overridden here, so the Text
    /// component is never used.
    /// </summary>
    TMP_Text GetText()
    {
        return GetComponent<TMP_Text>();
    }

    protected override string GetTextInternal()
    {
        return GetText().text;
    }

    protected override void SetTextInternal(string text)
    {
        GetText().text = text;
    }

    protected override Color GetTextColorInternal()
    {
        return GetText().color;
    }

    protected override void SetTextColorInternal(Color color)
    {
        GetText().color = color;
    }

    protected override bool DoesLineInfoIncludeTags()
    {
        return false;
    }

    protected override int[] GetLineInfo()
    {
        var text = GetText();

        // make sure to update mesh first
        text.ForceMeshUpdate();

        // The forced mesh update refreshes textInfo for the current text, and only lineCount
        // entries are read.
        TMP_TextInfo textInfo = GetText().textInfo;
        TMP_LineInfo[] linesInfo = textInfo.lineInfo;
        var lineCount = textInfo.lineCount;

        int[] lineStartCharIndex = new int[lineCount];

        for (int i = 0; i < lineCount; ++i)
        {
            TMP_LineInfo line = linesInfo[i];
            lineStartCharIndex[i] = line.firstCharacterIndex;
        }

        return lineStartCharIndex;
    }
}
