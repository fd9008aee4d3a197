/*
 * Drives DialogLine, Sequence and IncrementVariable by hand on top of a started game. The field
 * initializer starts the scene, and the constructor points DialogLine's default bubble and icon at
 * the game's groups. Each case then calls StartAction, followed by UpdateAction once per stepped
 * frame, as an owner would. The shared bubble and icon objects are read to tell what state a line
 * is in: scrolling, waiting for the action button, or closed.
 */
using UnityEngine;
using UnityEngine.UI;
using Action;
using Xunit;

// Dialog lines, sequences and the talk counter, in the example's scene (on the select screen).
public class DialogTests
{
    /// <summary>
    /// Field initializers run before the constructor body, so GameManager.ms_Instance already
    /// exists when the constructor reads it.
    /// </summary>
    private GameScene m_Scene = TestScene.StartGame();
    private GameObject m_Bubble;
    private GameObject m_Icon;
    private GameObject m_Actor;

    public DialogTests()
    {
        m_Bubble = GameManager.ms_Instance.m_SpeechBubbleGroup;
        m_Icon = GameManager.ms_Instance.m_ValidateIconGroup;
        DialogLine.ms_DefaultSpeechBubble = m_Bubble;
        DialogLine.ms_DefaultValidateIcon = m_Icon;
        m_Actor = new GameObject("Actor");
        m_Actor.transform.position = new Vector3(1.0f, 0.0f, 2.0f);
    }

    private DialogLine MakeLine(string text, Transform parent = null)
    {
        DialogLine line = TestScene.Make<DialogLine>("Line", parent);
        line.m_ActorTemplate = E_ActorTemplate.Custom;
        line.m_Actor = m_Actor;
        line.m_Text = text;
        return line;
    }

    // Runs frames, updating the action as its owner would, until it is done or the icon shows.
    private bool UpdateUntilIconOrDone(Action.Action action)
    {
        // Steps the scene before each update so game time advances. Returns true when the action
        // finishes, false once the icon shows, and fails after 500 frames.
        for (int frame = 0; frame < 500; ++frame)
        {
            m_Scene.Step();
            if (action.UpdateAction())
            {
                return true;
            }
            if (m_Icon.activeSelf)
            {
                return false;
            }
        }
        Assert.Fail("the line never ended nor showed its icon");
        return false;
    }

    private bool UpdateWithActionPressed(Action.Action action)
    {
        // Space is down only for this one UpdateAction call, so exactly one update sees the press.
        Host.SetKey("space", true);
        bool done = action.UpdateAction();
        Host.SetKey("space", false);
        return done;
    }

    private string BubbleText()
    {
        return m_Bubble.GetComponentInChildren<Text>().text;
    }

    [Fact]
    public void LineShowsOverItsAnchorScrollsAndWaitsForTheActionButton()
    {
        Transform head = new GameObject("Head").transform;
        head.SetParent(m_Actor.transform, false);
        head.localPosition = new Vector3(0.0f, 2.0f, 0.0f);
        m_Actor.AddComponent<DialogAnchor>().m_Anchor = head;
        DialogLine line = MakeLine("Hello there, ready to play?");

        line.StartAction();

        Assert.True(m_Bubble.activeSelf);
        Assert.False(m_Icon.activeSelf);
        Vector3 screenPoint = Camera.main.WorldToScreenPoint(head.position);
        // The bubble sits at the screen projection of the Head anchor, two units above the actor,
        // and not at the projection of the actor's own position.
        Assert.Equal(new Vector2(screenPoint.x, screenPoint.y), (Vector2)m_Bubble.transform.position);

        m_Scene.Step();
        // One frame in, the text is still scrolling and the line is not done.
        Assert.False(line.UpdateAction());
        Assert.True(m_Bubble.GetComponentInChildren<ScrollingText>().IsScrolling());

        Assert.False(UpdateUntilIconOrDone(line));
        Assert.Equal("Hello there, ready to play?", BubbleText());
        // With the full text and the icon shown, an update without the press still does not finish
        // the line.
        Assert.False(line.UpdateAction());

        Assert.True(UpdateWithActionPressed(line));
        Assert.False(m_Bubble.activeSelf);
        Assert.False(m_Icon.activeSelf);
    }

    [Fact]
    public void LineWithoutIconEndsByItselfAfterItsDelay()
    {
        DialogLine line = MakeLine("Boom!");
        line.m_DialogDelay = 1.0f;
        line.StartAction();
        // Cleared after StartAction, so the line has no icon to wait on and finishes once its 1 s
        // delay has passed in game time.
        line.m_ValidateIcon = null;
        float start = Time.time;

        Assert.True(UpdateUntilIconOrDone(line));

        Assert.True(Time.time - start >= 1.0f);
        Assert.False(m_Icon.activeSelf);
        Assert.False(m_Bubble.activeSelf);
    }

    [Fact]
    public void SequenceTalksThenCountsTheTalk()
    {
        Sequence talk = TestScene.Make<Sequence>("Talk");
        MakeLine("Nice weather today.", talk.transform);
        IncrementVariable count = TestScene.Make<IncrementVariable>("Count", talk.transform);
        count.m_VariableName = "TALK_COUNT_SOPHIE";
        MakeLine("Inactive lines are skipped.", talk.transform).gameObject.SetActive(false);

        talk.StartAction();
        // The counter stays 0 while the first line waits. The press then ends the line,
        // IncrementVariable adds 1 and the inactive last line is skipped, all within the one
        // update that returns true.
        Assert.False(UpdateUntilIconOrDone(talk));
        Assert.Equal(0, GameVariables.ms_Instance.GetValueInt(GameVariables.E_Var.TALK_COUNT_SOPHIE));

        Assert.True(UpdateWithActionPressed(talk));
        Assert.Equal(1, GameVariables.ms_Instance.GetValueInt(GameVariables.E_Var.TALK_COUNT_SOPHIE));
        Assert.False(m_Bubble.activeSelf);
    }

    [Fact]
    public void CancelHidesTheBubbleAndIcon()
    {
        Sequence talk = TestScene.Make<Sequence>("Talk");
        MakeLine("You walked away!", talk.transform);
        talk.StartAction();
        UpdateUntilIconOrDone(talk);
        Assert.True(m_Icon.activeSelf);

        talk.CancelAction();

        Assert.False(m_Bubble.activeSelf);
        Assert.False(m_Icon.activeSelf);
        // A cancelled sequence reports done on its next update.
        Assert.True(talk.UpdateAction());
    }

    [Fact]
    public void TranslationForTheCurrentLanguageReplacesTheText()
    {
        DialogLine line = MakeLine("Hello");
        Translation translation = line.gameObject.AddComponent<Translation>();
        // Sets m_Translations by name, with two entries, the second of them null.
        TestScene.Set(translation, "m_Translations", new string[] { "Bonjour", null });

        TranslationManager.ms_Instance.m_CurrentLanguage = E_Language.French;
        line.StartAction();
        UpdateUntilIconOrDone(line);
        Assert.Equal("Bonjour", BubbleText());

        // Spanish gets no translated text, so the line keeps its own m_Text. _COUNT lies past
        // every language and yields an empty string.
        TranslationManager.ms_Instance.m_CurrentLanguage = E_Language.Spanish;
        line.StartAction();
        UpdateUntilIconOrDone(line);
        Assert.Equal("Hello", BubbleText());
        Assert.Equal(string.Empty, translation.GetTranslation(E_Language._COUNT));
    }
}
