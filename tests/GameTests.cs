/*
 * Plays the whole game through the scene that TestScene.StartGame builds, a new one for each case
 * because xUnit makes a new instance per test. Helpers step frames until a condition holds, press
 * or hold keys, and read GameManager, PingPongMatch, TournamentManager and GameVariables state
 * along with the text from m_Scene.Describe. A match is lost by waiting and won by pressing space
 * when the ball reaches the player's hit time; ValidateLine closes dialog lines. The cases chain
 * these steps from the select screen through training, the first round and the lobby to the
 * endings and credits.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// The game through the example's scene, as it joins its parts.
public class GameTests
{
    private GameScene m_Scene = TestScene.StartGame();

    private GameManager Game
    {
        get { return GameManager.ms_Instance; }
    }

    private PingPongMatch Match
    {
        get { return PingPongMatch.ms_Instance; }
    }

    private void StepUntil(Func<bool> condition, float maxSeconds = 60.0f)
    {
        for (int frame = 0; !condition(); ++frame)
        {
            // Checks the condition before each step and fails once frame × FRAME_TIME reaches
            // maxSeconds, so a condition that is already true costs no frame.
            Assert.True(frame * GameScene.FRAME_TIME < maxSeconds, "timed out");
            m_Scene.Step();
        }
    }

    private bool IsValidateIconShown()
    {
        // A line may show either the icon in the group scene or the one in the match scene.
        return Game.m_ValidateIconGroup.activeInHierarchy || Game.m_ValidateIconMatch.activeInHierarchy;
    }

    // Waits for a dialog line to scroll and show its validate icon, then presses the action button.
    private void ValidateLine()
    {
        StepUntil(IsValidateIconShown);
        m_Scene.Press("space");
        Assert.False(IsValidateIconShown());
    }

    private bool IsBallComingToPlayer()
    {
        // The hit time is the ball's move duration minus the Poor timing's late limit; for
        // example, a 1.0 s move with a 0.1 s limit gives 0.9 s, and the check turns true from a
        // timer of 0.87 s.
        float hitTime = (float)TestScene.Get(Match, "m_BallMoveDuration") - Match.m_BallTimings[(int)PingPongMatch.E_BallTiming.Poor].m_LateTimeMax;
        // True only while the ball waits to be hit on player 0's turn, before any hit timing is
        // recorded (index −1), and no more than 0.03 s before the hit time.
        return TestScene.Get(Match, "m_BallState").ToString() == "PlayHit" && (int)TestScene.Get(Match, "m_PlayTurn") == 0
            && (int)TestScene.Get(Match, "m_HitBallTimingIndex") == -1 && (float)TestScene.Get(Match, "m_BallMoveTimer") + 0.03f >= hitTime;
    }

    private string Score()
    {
        return Match.m_ScoreTexts[0].text;
    }

    // Presses the action button each time the ball reaches the player's hit time, until the score changes.
    private void PlayPointWithGoodTiming()
    {
        string score = Score();
        // A point can take several exchanges, so the loop presses at each arrival and stops when
        // the score text changes; every press must be rated Excellent.
        while (score == Score())
        {
            StepUntil(() => IsBallComingToPlayer() || score != Score());
            if (score == Score())
            {
                m_Scene.Press("space");
                Assert.Equal("Excellent", Match.m_TimingTextPlayer1.text);
            }
        }
    }

    private void LoseMatch()
    {
        TournamentManager.E_Match matchType = TournamentManager.ms_Instance.GetMatchType();
        // No key is pressed, so each ball is missed until the match type changes or the tournament
        // ends.
        StepUntil(() => matchType != TournamentManager.ms_Instance.GetMatchType() || TournamentManager.ms_Instance.IsTournamentDone());
    }

    private void SelectDallasAndStart()
    {
        // Dallas is selected at start, so pressing right away plays him against Sophie.
        m_Scene.Press("space");
        Assert.Equal(Character.E_Character.Sophie, Game.m_MatchOpponent);
    }

    // Training and first round lost, then the lobby after the intro line.
    private void ReachLobby()
    {
        SelectDallasAndStart();
        LoseMatch();
        ValidateLine();
        LoseMatch();
        ValidateLine();
        Assert.True(Game.m_GroupScene.activeSelf);
        m_Scene.Wait(1.5f);
    }

    [Fact]
    public void SelectCyclesCharactersAndActionStartsTraining()
    {
        Animator selectAnimator = Game.m_PlayerSelectScene.GetComponent<Animator>();
        Assert.Equal(Character.E_Character.Dallas, Game.m_MatchPlayer);
        // Each Hold of the x axis moves the selection one step: Dallas to Sophie, two more steps
        // back round to Dallas, then a negative step from Dallas to Yann.
        m_Scene.Hold("keyboard1_x", 1.0f, 0.02f);
        Assert.Equal(Character.E_Character.Sophie, Game.m_MatchPlayer);
        Assert.True(selectAnimator.GetCurrentAnimatorStateInfo(0).IsTag("sophie"));
        m_Scene.Hold("keyboard1_x", 1.0f, 0.02f);
        m_Scene.Hold("keyboard1_x", 1.0f, 0.02f);
        Assert.Equal(Character.E_Character.Dallas, Game.m_MatchPlayer);
        m_Scene.Hold("keyboard1_x", -1.0f, 0.02f);
        Assert.Equal(Character.E_Character.Yann, Game.m_MatchPlayer);

        m_Scene.Press("space");

        Assert.False(Game.m_PlayerSelectScene.activeSelf);
        Assert.True(Game.m_MatchScene.activeSelf);
        Assert.Equal("TRAINING IN 1 SET", Match.m_TitleText.text);
        Assert.Contains("match: Yann (you) vs ", m_Scene.Describe());
    }

    [Fact]
    public void MatchPointsAreWonByTimedPressesAndLostWithoutThem()
    {
        SelectDallasAndStart();
        Assert.Equal("SCORE: 0 - 0", Score());

        PlayPointWithGoodTiming();

        Assert.Equal("SCORE: 1 - 0", Score());
        StepUntil(() => TournamentManager.ms_Instance.GetMatchType() == TournamentManager.E_Match.FirstRound);
        Assert.Equal(0, TournamentManager.ms_Instance.GetMatchesWon()); // training is not counted

        ValidateLine();
        Assert.Equal("FIRST ROUND IN 1 SET", Match.m_TitleText.text);
        // Without presses the first-round ball is missed, so the opponent scores and the player's
        // timing reads Missed.
        StepUntil(() => Score() != "SCORE: 0 - 0");
        Assert.Equal("SCORE: 0 - 1", Score());
        Assert.Equal("Missed", Match.m_TimingTextPlayer1.text);
    }

    [Fact]
    public void TournamentGoesFromTrainingToFirstRoundAgainstTheSameOpponent()
    {
        SelectDallasAndStart();
        LoseMatch();
        Assert.Equal(TournamentManager.E_Match.FirstRound, TournamentManager.ms_Instance.GetMatchType());
        // Sophie's line must show within 3 s of the match change before it is validated.
        StepUntil(() => m_Scene.Describe().Contains("(Sophie): \"Warm-up is over"), 3.0f);

        ValidateLine();

        Assert.Equal("FIRST ROUND IN 1 SET", Match.m_TitleText.text);
        Assert.Equal(Character.E_Character.Sophie, Game.m_MatchOpponent);
        // Losing the first round brings Yann as the next opponent and opens the group scene.
        LoseMatch();
        Assert.Equal(Character.E_Character.Yann, Game.m_MatchOpponent);
        Assert.True(Game.m_GroupScene.activeSelf);
    }

    [Fact]
    public void LobbyTalksLeadToTheNextMatch()
    {
        ReachLobby();
        Interaction sophie = Game.m_CharacterData[1].m_InteractionInstance.GetComponent<Interaction>();
        Vector3 start = Game.m_PlayerController.transform.position;
        // the capsule keeps its top (2) and floats its bottom the set distance above the ground
        CapsuleCollider capsule = Game.m_PlayerController.GetComponent<CapsuleCollider>();
        Assert.Equal(2.0f, capsule.center.y + 0.5f * capsule.height);
        Assert.Equal(Game.m_PlayerController.m_CapsuleDist, capsule.center.y - 0.5f * capsule.height);

        // Holding the y axis walks the player forward along z, more than 3 units, until Sophie's
        // talk icon shows.
        Host.SetAxis("keyboard1_y", 1.0f);
        StepUntil(() => sophie.m_Icon.activeSelf, 5.0f);
        Host.SetAxis("keyboard1_y", 0.0f);
        Assert.True(Game.m_PlayerController.transform.position.z > start.z + 3.0f);
        Assert.Contains("Sophie at (0.00, 0.00, 4.00) [talk: space]", m_Scene.Describe());

        // Each of the three talks freezes the player while the line shows and adds 1 to
        // TALK_COUNT_SOPHIE. After the third talk Yann's line appears, and validating it starts
        // the second round.
        for (int talk = 1; talk <= 3; ++talk)
        {
            StepUntil(() => sophie.m_Icon.activeSelf);
            m_Scene.Press("space");
            Assert.True(Game.m_PlayerController.m_FreezeMotion);
            ValidateLine();
            Assert.Equal(talk, GameVariables.ms_Instance.GetValueInt(GameVariables.E_Var.TALK_COUNT_SOPHIE));
        }
        StepUntil(() => m_Scene.Describe().Contains("(Yann): \"Enough chatting."), 3.0f);

        ValidateLine();

        Assert.True(Game.m_MatchScene.activeSelf);
        Assert.Equal("SECOND ROUND IN 1 SET", Match.m_TitleText.text);
    }

    [Fact]
    public void TooMuchTalkInTheLobbyEndsInDallasMeltdownAndCredits()
    {
        ReachLobby();
        // Setting the self-talk count to 4 directly brings up Dallas's line, and validating it
        // opens the group scene's credits.
        GameVariables.ms_Instance.SetValue(GameVariables.E_Var.TALK_COUNT_SELF, 4.0f);
        StepUntil(() => m_Scene.Describe().Contains("(Dallas): \"Talk, talk"), 3.0f);

        ValidateLine();

        Assert.True(Game.m_CreditsPanelGroup.activeSelf);
    }

    [Fact]
    public void BarkShowsOverTheHitterAndClosesByItself()
    {
        SelectDallasAndStart();
        StepUntil(IsBallComingToPlayer);
        // A timed hit shows a Boom! bark over Dallas, which then closes by itself without a press.
        m_Scene.Press("space");

        StepUntil(() => m_Scene.Describe().Contains("(Dallas): \"Boom!\""), 2.0f);
        StepUntil(() => BarkManager.ms_Instance.AllBarksDone(), 2.0f);
        Assert.DoesNotContain("Boom!", m_Scene.Describe());
    }

    [Fact]
    public void LosingEndsWithTheLoseTextThenCreditsThenSelect()
    {
        ReachLobby();
        // Yann's count is set to 3 before the next line; the ending text later lists it, with the
        // other counts at 0.
        GameVariables.ms_Instance.SetValue(GameVariables.E_Var.TALK_COUNT_YANN, 3.0f);
        ValidateLine();
        LoseMatch();

        Assert.True(TournamentManager.ms_Instance.IsTournamentDone());
        StepUntil(() => Game.m_CreditsPanelGroup.activeSelf);
        Assert.True(Game.m_EndingLosePanel.activeSelf);
        Assert.Contains("Lose: \"The tournament is over for you.", m_Scene.Describe());
        Assert.Contains("Yann 3, Sophie 0, / Dallas 0.", m_Scene.Describe());

        // A press while the credits animation runs keeps the credits up. Only after the done tag
        // and one more step does a press return to the select screen, with the talk counts reset.
        m_Scene.Press("space");
        Assert.True(Game.m_CreditsPanelGroup.activeSelf);
        StepUntil(() => Game.m_CreditsPanelGroup.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).IsTag("done"), 10.0f);
        m_Scene.Step();
        m_Scene.Press("space");

        Assert.True(Game.m_PlayerSelectScene.activeSelf);
        Assert.False(Game.m_EndingPanel.activeSelf);
        Assert.Equal(0, GameVariables.ms_Instance.GetValueInt(GameVariables.E_Var.TALK_COUNT_YANN));
    }

    [Fact]
    public void YannOutOfTheTournamentEndsInHisMeltdownAndCredits()
    {
        // A negative x step from Dallas selects Yann. The tournament then runs as it does for
        // Dallas up to the lobby, where Sophie's count is set to 3 before the next line.
        m_Scene.Hold("keyboard1_x", -1.0f, 0.02f);
        m_Scene.Press("space");
        Assert.Equal(Character.E_Character.Yann, Game.m_MatchPlayer);
        LoseMatch();
        ValidateLine();
        LoseMatch();
        ValidateLine();
        GameVariables.ms_Instance.SetValue(GameVariables.E_Var.TALK_COUNT_SOPHIE, 3.0f);
        ValidateLine();
        LoseMatch();

        // Losing the second round puts Yann out. His line shows in the match scene and closes into
        // the match credits, not the ending panel.
        StepUntil(() => m_Scene.Describe().Contains("(Yann): \"This is not how"), 3.0f);
        Assert.True(Game.m_MatchScene.activeSelf);
        ValidateLine();

        Assert.True(Game.m_CreditsPanelMatch.activeSelf);
        Assert.False(Game.m_EndingPanel.activeSelf);
    }
}
