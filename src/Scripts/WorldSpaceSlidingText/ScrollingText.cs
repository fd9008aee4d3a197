/*
 * Reveals a text component's content one character at a time. StartScrolling runs InitText, which
 * expands {variable} names, strips color tags and then all other tags while recording each tag's
 * range in m_Tags. InitText also lays the text out invisibly for one delay step and turns its line
 * wraps into explicit breaks, so wrapping stays put as the text grows. Update then shows a longer
 * prefix every m_Delay seconds, re-wrapped in the recorded tags. Subclasses replace the text
 * component through the virtual accessors.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ScrollingText : MonoBehaviour
{
    /// <summary>
    /// Source text before variable expansion and tag stripping; each restart begins from it.
    /// </summary>
    private string m_TextString;

    /// <summary>
    /// Color restored after InitText's transparent layout pass.
    /// </summary>
    private Color m_TextColor;

    public float m_Delay = 0.1f;

    /// <summary>
    /// Set from StartScrolling, through InitText's wait, until the reveal ends or stops;
    /// m_ScrollingInternal turns on only once InitText finishes.
    /// </summary>
    private bool m_Scrolling = false;

    private bool m_ScrollingInternal = false;

    /// <summary>
    /// Processed plain text with inserted breaks, revealed as growing prefixes.
    /// </summary>
    private string m_ScrollingText;
    private float m_ScrollingTimer;
    private int m_ScrollingCharCount;

    /// <summary>
    /// Filled by InitText, re-applied by ApplyTags each frame, and cleared by StopScrolling.
    /// </summary>
    private ArrayList m_Tags = new ArrayList();

    /// <summary>
    /// The inclusive first and last indices point at the inner text's characters in tag-free
    /// output.
    /// </summary>
    private class HtmlTag
    {
        public string m_OpeningText;
        public string m_InnerText;
        public string m_ClosingText;
        public int m_FirstCharIndex;
        public int m_LastCharIndex;
    }

    Text GetText()
    {
        return GetComponent<Text>();
    }

    public void ResetText()
    {
        if (isActiveAndEnabled)
        {
            StopScrolling();
            StartScrolling();
        }
    }

    /// <summary>
    /// When active, the restart replaces this raw text at once with the invisible layout pass. When
    /// inactive, the raw text stays until OnEnable starts the reveal.
    /// </summary>
    public void SetText(string text)
    {
        m_TextString = text;
        SetTextInternal(text);

        if (isActiveAndEnabled)
        {
            StopScrolling();
            StartScrolling();
        }
    }

    protected virtual string GetTextInternal()
    {
        return GetText().text;
    }

    protected virtual void SetTextInternal(string text)
    {
        GetText().text = text;
    }

    public void SetTextColor(Color color)
    {
        m_TextColor = color;
        SetTextColorInternal(color);
    }

    protected virtual Color GetTextColorInternal()
    {
        return GetText().color;
    }

    protected virtual void SetTextColorInternal(Color color)
    {
        GetText().color = color;
    }

    public bool IsScrolling()
    {
        return m_Scrolling;
    }

    /// <summary>
    /// Awake runs before OnEnable, so the first reveal uses the text and color set on the
    /// component.
    /// </summary>
    void Awake()
    {
        // store initial values
        m_TextString = GetTextInternal();
        m_TextColor = GetTextColorInternal();
    }

    void OnEnable()
    {
        StartScrolling();
    }

    void OnDisable()
    {
        StopScrolling();
    }

    void Update()
    {
        // The timer advances after display, so the first frame shows nothing and the first
        // character appears once m_Delay has passed.
        if (m_ScrollingInternal)
        {
            // increment char count
            int numCharsToAdd = Mathf.FloorToInt(m_ScrollingTimer / m_Delay);
            m_ScrollingTimer -= (numCharsToAdd * m_Delay);
            m_ScrollingCharCount += numCharsToAdd;

            // Clamped because a long frame can push the count past the end of the text.
            int charCount = Mathf.Min(m_ScrollingCharCount, m_ScrollingText.Length);

            string textToDisplay = m_ScrollingText.Substring(0, charCount);

            if (m_Tags.Count > 0)
            {
                textToDisplay = ApplyTags(textToDisplay);
            }

            SetTextInternal(textToDisplay);

            // StopScrolling clears state and tags, but the full text set above stays displayed.
            if (m_ScrollingCharCount >= m_ScrollingText.Length)
            {
                StopScrolling();
            }

            // increment timer
            m_ScrollingTimer += Time.deltaTime;
        }
    }

    void StartScrolling()
    {
        m_Scrolling = true;
        StartCoroutine(InitText());
    }

    /// <summary>
    /// StopAllCoroutines also ends an InitText that is still waiting, so restarts never overlap.
    /// </summary>
    void StopScrolling()
    {
        StopAllCoroutines();
        m_Scrolling = false;
        m_ScrollingInternal = false;
        m_Tags.Clear();
    }

    /// <summary>
    /// Color tags come out first so FixTags can correct their positions, and m_ScrollingInternal is
    /// set last so Update never reads half-built state.
    /// </summary>
    IEnumerator InitText()
    {
        // parse variables
        string processedText = ParseVariables(m_TextString);
        string noColorText = ParseTags(processedText, m_Tags, "color");

        // store unparsed text
        SetTextInternal(noColorText);

        // temporary make the text transparent
        Color textColorTransparent = Color.black;
        textColorTransparent.a = 0;
        SetTextColorInternal(textColorTransparent);

        // force refresh on re-enable if an autosize fitter is attached to parent
        ContentSizeFitter parentFitter = transform.parent.parent.GetComponent<ContentSizeFitter>();
        // As above, this requires a parent and a grandparent; missing components come back null
        // and are skipped.
        HorizontalLayoutGroup parentLayout = transform.parent.parent.GetComponent<HorizontalLayoutGroup>();
        HorizontalLayoutGroup childLayout = transform.parent.GetComponent<HorizontalLayoutGroup>();

        // Activate layout
        if (parentFitter)
        {
            parentFitter.enabled = true;
        }
        if (parentLayout)
        {
            parentLayout.enabled = true;
        }
        if (childLayout)
        {
            childLayout.enabled = true;
        }

        // wait one delay step to make sure the text component has been updated
        yield return new WaitForSeconds(m_Delay);

        m_ScrollingText = string.Empty;

        // Color tag positions still count the characters of other tags; FixTags moves them to
        // tag-free positions.
        FixTags(noColorText);

        // parse text into lines each time text changes
        if (DoesLineInfoIncludeTags())
        {
            // Line starts here index tagged text, so breaks go in before stripping; this ParseTags
            // call also appends the remaining tags to m_Tags.
            m_ScrollingText = ParseLines(noColorText);
            m_ScrollingText = ParseTags(m_ScrollingText, m_Tags);
        }
        else
        {
            // Line starts index tag-free text here, so tags are stripped first.
            m_ScrollingText = ParseTags(noColorText, m_Tags);
            m_ScrollingText = ParseLines(m_ScrollingText);
        }

        // Deactivate layout
        if (parentFitter)
        {
            // Disabled again so these components stop re-laying out the container while the text
            // grows.
            parentFitter.enabled = false;
        }
        if (parentLayout)
        {
            parentLayout.enabled = false;
        }
        if (childLayout)
        {
            childLayout.enabled = false;
        }

        // revert original text & color
        SetTextInternal(string.Empty);
        SetTextColorInternal(m_TextColor);

        // Reset so each reveal starts at the first character with no carried time.
        m_ScrollingTimer = 0;
        m_ScrollingCharCount = 0;

        m_ScrollingInternal = true;
    }

    /// <summary>
    /// Turns each soft wrap into a '\n'. A space ending the line is replaced, a line already ending
    /// in '\n' is kept, and otherwise a break is inserted. Example: "hello world" with starts [0,
    /// 6] gives "hello\nworld". With no line info, the text comes back unchanged.
    /// </summary>
    string ParseLines(string rawText)
    {
        string textWithCarriageReturns = string.Empty;

        int[] lineStartCharIndex = GetLineInfo();

        int lastCharIndex = 0;
        for (int i = 0; i < lineStartCharIndex.Length; ++i)
        {
            int charIndex = lineStartCharIndex[i];

            if (charIndex > 0)
            {
                textWithCarriageReturns += rawText.Substring(lastCharIndex, charIndex - lastCharIndex);

                // add a new line manually if it wasn't the last data left in the line
                if (textWithCarriageReturns[textWithCarriageReturns.Length - 1] != '\n')
                {
                    if (textWithCarriageReturns[textWithCarriageReturns.Length - 1] == ' ')
                    {
                        textWithCarriageReturns = textWithCarriageReturns.Substring(0, textWithCarriageReturns.Length - 1);
                    }

                    textWithCarriageReturns += '\n';
                }
            }

            lastCharIndex = charIndex;
        }

        textWithCarriageReturns += rawText.Substring(lastCharIndex);

        return textWithCarriageReturns;
    }

    /// <summary>
    /// Replaces each {name} with GameVariables.ms_Instance.GetValueString(name). A '{' with no
    /// later '}', or with another '{' before its '}', stays literal: "a{b{c}" gives "a{b" plus the
    /// value of c. A lone '}' is copied as text.
    /// </summary>
    string ParseVariables(string rawText)
    {
        var parsedText = string.Empty;
        var openingChar = '{';
        var closingChar = '}';

        var lastCharIndex = 0;
        while (lastCharIndex < rawText.Length)
        {
            var charIndex = rawText.IndexOf(openingChar, lastCharIndex);
            if (charIndex < 0)
            {
                break;
            }
            else
            {
                var length = charIndex - lastCharIndex;
                if (length > 0)
                {
                    parsedText += rawText.Substring(lastCharIndex, length);
                }

                var openingCharNextIndex = rawText.IndexOf(openingChar, charIndex + 1);
                var closingCharIndex = rawText.IndexOf(closingChar, charIndex);
                if (closingCharIndex < 0 ||
                    openingCharNextIndex > -1 && closingCharIndex > openingCharNextIndex)
                {
                    parsedText += openingChar;
                    lastCharIndex = charIndex + 1;
                    continue;
                }

                var variableNameLength = closingCharIndex - charIndex - 1;
                var variableName = rawText.Substring(charIndex + 1, variableNameLength);
                var variableValue = GameVariables.ms_Instance.GetValueString(variableName);
                parsedText += variableValue;

                lastCharIndex = closingCharIndex + 1;
            }
        }

        var remainingLength = rawText.Length - lastCharIndex;
        if (remainingLength > 0)
        {
            parsedText += rawText.Substring(lastCharIndex, remainingLength);
        }

        return parsedText;
    }

    /// <summary>
    /// Strips tags that start with "&lt;" + filter or "&lt;/" + filter. Openings are stacked at
    /// their output position, and a closing completes the latest one and appends it to tagsList, so
    /// inner tags come first. Unmatched tags are dropped unrecorded, and a '&lt;' with no later
    /// '&gt;' stays as text. Example: "a&lt;b&gt;cd&lt;/b&gt;e" gives "acde" and a tag over 1..2
    /// with inner text "cd".
    /// </summary>
    string ParseTags(string rawText, ArrayList tagsList, string filter = "")
    {
        var parsedText = string.Empty;
        var openingTag = "<" + filter;
        var closingTag = "</" + filter;

        var tags = new ArrayList();

        var lastCharIndex = 0;
        while (lastCharIndex < rawText.Length)
        {
            var charIndexOpening = rawText.IndexOf(openingTag, lastCharIndex);
            var charIndexClosing = rawText.IndexOf(closingTag, lastCharIndex);

            int charIndex;
            if (charIndexOpening >= 0 && charIndexClosing >= 0)
            {
                charIndex = Mathf.Min(charIndexOpening, charIndexClosing);
            }
            else
            {
                charIndex = Mathf.Max(charIndexOpening, charIndexClosing);
            }

            // all opening have a closing one and we dont have any other opening to process
            if (charIndex < 0)
            {
                break;
            }

            // With an empty filter, the opening search also finds the '<' of '</', so equal
            // indices count as a closing tag.
            var isClosing = charIndex == charIndexClosing;

            // get delta till current closing character
            var length = charIndex - lastCharIndex;
            if (length > 0)
            {
                parsedText += rawText.Substring(lastCharIndex, length);
            }

            // get index for closing character [>]
            var characterClosingIndex = rawText.IndexOf('>', charIndex);
            if (characterClosingIndex < 0)
            {
                parsedText += rawText[charIndex];
                lastCharIndex = charIndex + 1;
            }
            else
            {
                var tagLength = characterClosingIndex - charIndex + 1;

                // if it's an opening tag, store it with the text cut
                if (!isClosing)
                {
                    var newTag = new HtmlTag();
                    newTag.m_OpeningText = rawText.Substring(charIndex, tagLength);
                    newTag.m_FirstCharIndex = parsedText.Length;
                    tags.Add(newTag);
                }
                // if it's a closing tag then assign it to the latest opening
                else if (tags.Count > 0)
                {
                    var latestTag = tags[tags.Count - 1] as HtmlTag;
                    latestTag.m_ClosingText = rawText.Substring(charIndex, tagLength);
                    latestTag.m_LastCharIndex = parsedText.Length - 1;
                    latestTag.m_InnerText = parsedText.Substring(latestTag.m_FirstCharIndex);
                    if (tagsList != null)
                    {
                        tagsList.Add(latestTag);
                    }
                    tags.RemoveAt(tags.Count - 1);
                }

                lastCharIndex = characterClosingIndex + 1;
            }
        }

        var remainingLength = rawText.Length - lastCharIndex;
        if (remainingLength > 0)
        {
            parsedText += rawText.Substring(lastCharIndex, remainingLength);
        }

        return parsedText;
    }

    /// <summary>
    /// Subtracts the tag characters that come before each tag and strips tags from its inner text.
    /// Example: "&lt;b&gt;hi&lt;/b&gt; yo" with a tag at 10..11; the prefix "&lt;b&gt;hi&lt;/b&gt;
    /// " strips to 3 characters, which moves the tag to 3..4 in "hi yo".
    /// </summary>
    void FixTags(string rawText)
    {
        if (m_Tags.Count == 0)
        {
            return;
        }

        var allTags = new ArrayList();
        ParseTags(rawText, allTags);

        // do not continue parsing if we have no tags
        if (allTags.Count == 0)
        {
            return;
        }

        foreach (HtmlTag tag in m_Tags)
        {
            // the other tags' texts before this tag
            var toRemove = tag.m_FirstCharIndex - ParseTags(rawText.Substring(0, tag.m_FirstCharIndex), null).Length;

            tag.m_FirstCharIndex -= toRemove;
            tag.m_LastCharIndex -= toRemove;

            // fix deprecated inner text
            var newInnerText = ParseTags(tag.m_InnerText, null);
            var removed = tag.m_InnerText.Length - newInnerText.Length;

            if (removed > 0)
            {
                tag.m_InnerText = newInnerText;
                tag.m_LastCharIndex -= removed;
            }
        }
    }

    /// <summary>
    /// Before each character, writes the openings of tags starting there, and after it the closings
    /// of tags ending there. It then closes tags still open at the end of the prefix, so a tag over
    /// 1..2 on "ac" gives "a&lt;b&gt;c&lt;/b&gt;". Closings at one index run in reverse, so tags
    /// listed i then b on "x" give "&lt;i&gt;&lt;b&gt;x&lt;/b&gt;&lt;/i&gt;". A non-empty
    /// ignoreFilter skips tags whose opening contains it.
    /// </summary>
    string ApplyTags(string rawText, string ignoreFilter = "")
    {
        var parsedText = string.Empty;

        for (var i = 0; i < rawText.Length; ++i)
        {
            var opening = string.Empty;
            var closing = string.Empty;

            foreach (HtmlTag tag in m_Tags)
            {
                if (ignoreFilter.Length > 0 && tag.m_OpeningText.Contains(ignoreFilter))
                {
                    continue;
                }

                if (tag.m_FirstCharIndex == i)
                {
                    opening += tag.m_OpeningText;
                }
                if (tag.m_LastCharIndex == i)
                {
                    // reverse order for closing tags
                    closing = tag.m_ClosingText + closing;
                }
            }

            parsedText += opening;
            parsedText += rawText[i];
            parsedText += closing;
        }

        var remainingClosingTags = string.Empty;
        foreach (HtmlTag tag in m_Tags)
        {
            if (ignoreFilter.Length > 0 && tag.m_OpeningText.Contains(ignoreFilter))
            {
                continue;
            }

            if (tag.m_FirstCharIndex < rawText.Length && tag.m_LastCharIndex >= rawText.Length)
            {
                remainingClosingTags = tag.m_ClosingText + remainingClosingTags;
            }
        }

        parsedText += remainingClosingTags;

        return parsedText;
    }

    /// <summary>
    /// True when GetLineInfo indices count tag characters; InitText then inserts breaks before
    /// stripping.
    /// </summary>
    protected virtual bool DoesLineInfoIncludeTags()
    {
        return true;
    }

    /// <summary>
    /// Gets the start index of each line from the Text's layout generator; no lines gives an empty
    /// array.
    /// </summary>
    protected virtual int[] GetLineInfo()
    {
        List<UILineInfo> lines = new List<UILineInfo>();
        GetText().cachedTextGeneratorForLayout.GetLines(lines);

        int[] lineStartCharIndex = new int[lines.Count];

        for (int i = 0; i < lines.Count; ++i)
        {
            lineStartCharIndex[i] = lines[i].startCharIdx;
        }

        return lineStartCharIndex;
    }

}
