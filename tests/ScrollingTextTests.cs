/*
 * Runs the typewriter components frame by frame and checks the strings they show. MakeText builds
 * and activates a text object. Scroll then advances the test host in 0.1-second frames until
 * IsScrolling turns false, recording each distinct text value. The assertions check the final
 * string and chosen steps along the way. The constructor sets TALK_COUNT_YANN to 3 so that braces
 * in the source text have a value to put in.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Xunit;

// Typewriter text, uGUI and TextMeshPro variants.
public class ScrollingTextTests
{
    public ScrollingTextTests()
    {
        TestScene.Reset();
        TestScene.Make<GameVariables>("GameVariables").SetValue(GameVariables.E_Var.TALK_COUNT_YANN, 3.0f);
    }

    // The text object sits in a panel in a bubble, as ScrollingText expects; built inactive, then shown.
    private static T MakeText<T>(string text, int width) where T : Component
    {
        GameObject bubble = new GameObject("Bubble");
        // The bubble stays inactive while children and components are added, so the scroller first
        // becomes active only below, after its text is already set.
        bubble.SetActive(false);
        GameObject panel = new GameObject("Panel");
        panel.transform.SetParent(bubble.transform, false);
        panel.AddComponent<HorizontalLayoutGroup>();
        GameObject go = new GameObject("Text");
        go.transform.SetParent(panel.transform, false);
        // The width is the line length the scroller wraps to. Tests that pass 0 expect no inserted
        // line breaks in the final text.
        go.AddComponent<RectTransform>().sizeDelta = new Vector2(width, 0.0f);
        T component = go.AddComponent<T>();
        if (component is Text)
        {
            (component as Text).text = text;
            go.AddComponent<ScrollingText>();
        }
        else
        {
            (component as TMP_Text).text = text;
            go.AddComponent<ScrollingTextPro>();
        }
        bubble.SetActive(true);
        return component;
    }

    // Every text shown while scrolling, the last one when it stops.
    private static List<string> Scroll(ScrollingText scrolling, System.Func<string> text)
    {
        List<string> shown = new List<string>();
        // The cap of 1000 frames stops a scroller that never finishes, and the assertion after the
        // loop then fails instead of the test hanging.
        for (int frame = 0; frame < 1000 && scrolling.IsScrolling(); ++frame)
        {
            TestScene.Frames(1, 0.1f);
            // The text is read after each frame, so the value before the first frame is never
            // recorded, and only changes from the last recorded value are added.
            if (shown.Count == 0 || shown[shown.Count - 1] != text())
            {
                shown.Add(text());
            }
        }
        Assert.False(scrolling.IsScrolling());
        return shown;
    }

    /// <summary>
    /// Checks that a step has as many lowercase colour opening tags as closing ones, and that it
    /// does not end inside an unfinished tag such as "Won 3 &lt;col".
    /// </summary>
    private static void AssertTagsWhole(string text)
    {
        Assert.Equal(Regex.Matches(text, "<color=[a-z]+>").Count, Regex.Matches(text, "</color>").Count);
        Assert.DoesNotMatch("<[^>]*$", text);
    }

    [Fact]
    public void TypewriterSubstitutesVariablesKeepsColourTagsWholeAndBreaksLinesFirst()
    {
        Text text = MakeText<Text>("Won {TALK_COUNT_YANN} <color=red>times</color> today", 13);
        ScrollingText scrolling = text.GetComponent<ScrollingText>();

        List<string> shown = Scroll(scrolling, () => text.text);

        // With width 13 and tags not counted, "Won 3 times" is 11 visible characters and adding "
        // today" makes 17, so the break goes before "today".
        string final = "Won 3 <color=red>times</color>\ntoday";
        Assert.Equal(final, shown[shown.Count - 1]);
        // A partly shown coloured word keeps its closing tag right after the two letters shown so
        // far.
        Assert.Contains("Won 3 <color=red>ti</color>", shown);
        foreach (string step in shown)
        {
            AssertTagsWhole(step);
            // With the tags removed, every step must be a prefix of the final text, so letters
            // appear in order and the newline comes before "today" starts.
            Assert.StartsWith(Regex.Replace(step, "</?color[^>]*>", string.Empty), Regex.Replace(final, "</?color[^>]*>", string.Empty));
        }
    }

    [Fact]
    public void NestedTagsAndAColourAfterOtherTagsCoverTheirOwnText()
    {
        Text text = MakeText<Text>("<b>a<i>b</i>c</b> <color=red>d</color> <i>e</i>", 0);

        List<string> shown = Scroll(text.GetComponent<ScrollingText>(), () => text.text);

        Assert.Equal("<b>a<i>b</i>c</b> <color=red>d</color> <i>e</i>", shown[shown.Count - 1]);
        // After "ab" the inner and outer tags are closed in nesting order.
        Assert.Contains("<b>a<i>b</i></b>", shown);
    }

    [Fact]
    public void UnmatchedBraceAndLessThanStayInTheText()
    {
        Text text = MakeText<Text>("Level {up <3", 0);

        // "{up" has no closing brace and "<3" has no closing bracket, so both stay as literal
        // characters.
        Assert.Equal("Level {up <3", Scroll(text.GetComponent<ScrollingText>(), () => text.text)[^1]);
    }

    [Fact]
    public void SetTextAndResetTextScrollAgain()
    {
        Text text = MakeText<Text>("First", 0);
        ScrollingText scrolling = text.GetComponent<ScrollingText>();
        Scroll(scrolling, () => text.text);

        scrolling.SetText("Second line");
        Assert.True(scrolling.IsScrolling());
        Assert.Equal("Second line", Scroll(scrolling, () => text.text)[^1]);

        scrolling.ResetText();
        Assert.True(scrolling.IsScrolling());
        // Deactivating the bubble, the text's grandparent, ends scrolling at once.
        text.transform.parent.parent.gameObject.SetActive(false);
        Assert.False(scrolling.IsScrolling());
    }

    [Fact]
    public void TextMeshProWrapsWithoutCountingTags()
    {
        TMP_Text text = MakeText<TMP_Text>("<color=red>aaaa</color> bbbb cccc", 10);
        ScrollingText scrolling = text.GetComponent<ScrollingText>();

        List<string> shown = Scroll(scrolling, () => text.text);

        // "aaaa bbbb" is 9 visible characters within width 10, so only "cccc" moves to the next
        // line.
        Assert.Equal("<color=red>aaaa</color> bbbb\ncccc", shown[shown.Count - 1]);
        Assert.Contains("<color=red>aa</color>", shown);
        Assert.Equal(Color.white, text.color);
    }
}
