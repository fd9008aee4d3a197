/*
 * Builds a complete game hierarchy in code, wires it into the game's managers, and then drives it
 * one fixed frame at a time for a text front end. Build creates the objects and activates them
 * once, at the end. Step runs one engine frame and also times how long each credits panel has been
 * shown. Wait, Press and Hold turn input commands into a series of Step calls. Describe reads the
 * live GameManager, PingPongMatch, both canvases and the audio sources into one text block, so it
 * only makes sense after Build.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Text;
using Action;

// The host's part: builds the scene that Unity would load (managers, the three scenes, canvas, prefabs,
// NPC interactions, dialog and bark lines, silent placeholder clips) and runs its frames.
public class GameScene
{
    /// <summary>
    /// Fixed frame length of 0.02 s, which is 50 frames per simulated second; callers also use it
    /// as the default command duration.
    /// </summary>
    public const float FRAME_TIME = 0.02f;
    /// <summary>
    /// Seconds a credits panel must stay active before Step plays its "done" state.
    /// </summary>
    private const float CREDITS_SCROLL_TIME = 4.0f;

    public GameObject m_Root;
    public GameObject m_Canvas;
    public GameObject m_MatchCanvas;
    public GameObject m_AudioManager;
    /// <summary>
    /// Filled in BuildScene with the group credits animator first, then the match one; Step pairs
    /// each entry by index with m_CreditsTimers.
    /// </summary>
    public Animator[] m_CreditsAnimators;
    /// <summary>
    /// Seconds each credits animator has been active, kept at the same length and order as
    /// m_CreditsAnimators.
    /// </summary>
    private float[] m_CreditsTimers;

    public static GameScene Build()
    {
        GameScene scene = new GameScene();
        // BuildScene activates the root as its last step, so the components have already woken up
        // when Build returns.
        scene.BuildScene();
        return scene;
    }

    // One frame of the engine; the credits panels reach their "done" state as their animation would.
    public void Step()
    {
        // The engine frame runs first, so a panel activated during this frame starts counting in
        // this same Step.
        Host.RunFrame(FRAME_TIME);

        for (int i = 0; i < m_CreditsAnimators.Length; ++i)
        {
            // A hidden panel's timer goes back to zero, so each time the panel is shown again it
            // waits the full 4 s before "done".
            if (!m_CreditsAnimators[i].isActiveAndEnabled)
            {
                m_CreditsTimers[i] = 0.0f;
            }
            else if (m_CreditsTimers[i] < CREDITS_SCROLL_TIME)
            {
                m_CreditsTimers[i] += FRAME_TIME;
                if (m_CreditsTimers[i] >= CREDITS_SCROLL_TIME)
                {
                    m_CreditsAnimators[i].Play("done");
                }
            }
        }
    }

    public void Wait(float seconds)
    {
        // Rounds to whole frames and runs at least one: 0.5 s gives 25 frames, while 0, 0.005 or a
        // negative time gives 1.
        int frames = Mathf.Max(1, Mathf.RoundToInt(seconds / FRAME_TIME));
        for (int i = 0; i < frames; ++i)
        {
            Step();
        }
    }

    // A key pressed for one frame, then a frame with it released.
    public void Press(string key)
    {
        // A press costs two frames (0.04 s): one with the key down and one with it up, so the game
        // sees both edges.
        Host.SetKey(key, true);
        Step();
        Host.SetKey(key, false);
        Step();
    }

    // Keyboard 1's axis held for some frames, then a frame with it released.
    public void Hold(string axis, float value, float seconds)
    {
        // The axis stays at the value for Wait's frame count (at least one), then one more frame
        // runs at zero; for example, 0.1 s gives 5 held frames plus 1 released frame.
        Host.SetAxis(axis, value);
        Wait(seconds);
        Host.SetAxis(axis, 0.0f);
        Step();
    }

    // What the screen shows: the scene, the selected character, the ball, the lobby's people, every visible text, the music.
    public string Describe()
    {
        // Reads the singleton GameManager from the scene that Build created; each scene section
        // below prints only while its root object is active.
        GameManager gameManager = GameManager.ms_Instance;
        StringBuilder screen = new StringBuilder();
        // Game time in seconds, with two decimals.
        screen.AppendFormat("[{0:0.00} s] ", Time.time);
        if (gameManager.m_PlayerSelectScene.activeSelf)
        {
            screen.AppendFormat("select: {0}  (left/right to change, space to start)\n", gameManager.m_MatchPlayer);
        }
        if (gameManager.m_MatchScene.activeSelf)
        {
            screen.AppendFormat("match: {0} (you) vs {1}, ball at {2}\n", gameManager.m_MatchPlayer, gameManager.m_MatchOpponent, Format(PingPongMatch.ms_Instance.m_Ball.position));
        }
        if (gameManager.m_GroupScene.activeSelf)
        {
            screen.Append("lobby:");
            // The player line is left out while no controller exists; the NPC list is printed
            // either way.
            if (null != gameManager.m_PlayerController)
            {
                screen.AppendFormat(" you ({0}) at {1};", gameManager.m_MatchPlayer, Format(gameManager.m_PlayerController.transform.position));
            }
            foreach (GameManager.CharacterData data in gameManager.m_CharacterData)
            {
                // Characters whose interaction instance is unset or inactive are skipped, so only
                // NPCs actually present in the lobby are listed.
                if (null != data.m_InteractionInstance && data.m_InteractionInstance.activeInHierarchy)
                {
                    // The talk marker follows the active state of the interaction's icon object,
                    // not the distance to the player.
                    bool icon = data.m_InteractionInstance.GetComponent<Interaction>().m_Icon.activeInHierarchy;
                    screen.AppendFormat(" {0} at {1}{2};", data.m_Character, Format(data.m_InteractionInstance.transform.position), icon ? " [talk: space]" : string.Empty);
                }
            }
            screen.Append("\n");
        }
        // The match canvas is listed before the main canvas, which fixes the order of the text
        // lines.
        DescribeTexts(screen, m_MatchCanvas);
        DescribeTexts(screen, m_Canvas);

        screen.Append("music:");
        // Only looping sources that are playing above 0.01 volume count as music, so faded-out
        // loops and the one-shot BallBounce/BallHit clips are left out.
        foreach (AudioSource source in m_AudioManager.GetComponentsInChildren<AudioSource>())
        {
            if (source.loop && source.isPlaying && source.volume > 0.01f)
            {
                screen.AppendFormat(" {0} ({1:0.00})", source.name, source.volume);
            }
        }
        return screen.ToString();
    }

    /// <summary>
    /// Appends one line for each visible Text under the canvas, labelled by the panel it belongs
    /// to.
    /// </summary>
    private static void DescribeTexts(StringBuilder screen, GameObject canvas)
    {
        foreach (Text text in canvas.GetComponentsInChildren<Text>())
        {
            // Texts that are inactive, fully transparent or empty are not on screen, so they are
            // skipped.
            if (!text.isActiveAndEnabled || text.color.a <= 0.0f || text.text.Length == 0)
            {
                continue;
            }
            // The panel is the text's parent; a scrolling text sits under Body, so it goes one
            // level higher. For example, Win/Body/Text is labelled "Win" and BubbleGroup/Body/Text
            // is labelled "BubbleGroup".
            Transform panel = text.transform.parent;
            if (null != text.GetComponent<ScrollingText>())
            {
                panel = panel.parent;
            }
            // A text placed directly on a canvas, such as Score1 on MatchCanvas, has no panel, so
            // its own name is used instead.
            string label = null != panel.GetComponent<Canvas>() ? text.name : panel.name;
            screen.AppendFormat("  {0}{1}: \"{2}\"", label, Speaker(panel), text.text.Replace("\n", " / "));
            // MakeValidateIcon puts the icon as a direct child named ValidateIcon, so Find looks
            // for it by that name.
            Transform validateIcon = panel.Find("ValidateIcon");
            if (null != validateIcon && validateIcon.gameObject.activeSelf)
            {
                screen.Append("  [space]");
            }
            screen.Append("\n");
        }
    }

    // The character whose anchor the bubble stands over.
    private static string Speaker(Transform bubble)
    {
        // With no actor manager or camera there is nothing to project, so no speaker is named.
        if (null == ActorManager.ms_Instance || null == Camera.main)
        {
            return string.Empty;
        }
        // Only these three characters are checked, in this order; the first one whose anchor
        // matches wins.
        foreach (Character.E_Character character in new Character.E_Character[] { Character.E_Character.Yann, Character.E_Character.Sophie, Character.E_Character.Dallas })
        {
            GameObject actor = ActorManager.ms_Instance.GetActor(ActorManager.ms_Instance.GetActorTemplate(character));
            if (null == actor)
            {
                continue;
            }
            DialogAnchor dialogAnchor = actor.GetComponent<DialogAnchor>();
            // The dialog anchor is used when one is set; otherwise the position is taken from the
            // actor's own transform.
            Transform anchor = null != dialogAnchor && null != dialogAnchor.m_Anchor ? dialogAnchor.m_Anchor : actor.transform;
            Vector3 screenPoint = Camera.main.WorldToScreenPoint(anchor.position);
            // Only screen x and y are compared and depth is dropped; the bubble counts as this
            // character's when it is within 1 pixel of the projected anchor.
            if (((Vector2)screenPoint - (Vector2)bubble.position).magnitude < 1.0f)
            {
                return " (" + character + ")";
            }
        }
        return string.Empty;
    }

    private static string Format(Vector3 position)
    {
        // Invariant culture keeps a decimal point in every locale, so (-5, 0, 2) always prints as
        // (-5.00, 0.00, 2.00).
        return string.Format(System.Globalization.CultureInfo.InvariantCulture, "({0:0.00}, {1:0.00}, {2:0.00})", position.x, position.y, position.z);
    }

    private void BuildScene()
    {
        // Built inactive, then activated at once, as a loaded scene wakes up.
        m_Root = new GameObject("Game");
        m_Root.SetActive(false);
        Transform root = m_Root.transform;

        // Each manager gets its own child object under the root, in creation order, ahead of
        // GameManager.
        Make("InputManager", root).AddComponent<InputManager>();
        Make("GameVariables", root).AddComponent<GameVariables>();
        Make("TranslationManager", root).AddComponent<TranslationManager>();
        Make("GamePhysics", root).AddComponent<GamePhysics>();
        Make("ActorManager", root).AddComponent<ActorManager>();
        Make("InteractionManager", root).AddComponent<InteractionManager>();
        Make("TournamentManager", root).AddComponent<TournamentManager>();
        BuildAudio(root);

        // m_Canvas must exist before BuildBarks, MakeBubble and MakeCredits, since they all parent
        // their objects to it.
        m_Canvas = Make("Canvas", root);
        m_Canvas.AddComponent<RectTransform>();
        m_Canvas.AddComponent<Canvas>();

        GameManager gameManager = Make("GameManager", root).AddComponent<GameManager>();
        BuildBarks(root);

        // Select scene
        gameManager.m_PlayerSelectScene = Make("SelectScene", root);
        gameManager.m_PlayerSelectScene.AddComponent<Animator>();
        MakeCamera("SelectCamera", gameManager.m_PlayerSelectScene.transform, new Vector3(0.0f, 1.5f, -5.0f), new Vector3(5.0f, 0.0f, 0.0f));

        // Lobby
        gameManager.m_GroupScene = Make("LobbyScene", root);
        Transform lobby = gameManager.m_GroupScene.transform;
        // The lobby camera looks at this point at z = 12, and each player prefab's controller
        // receives it too.
        Transform cameraTarget = Make("CameraTarget", lobby, new Vector3(0.0f, 0.0f, 12.0f)).transform;
        Camera lobbyCamera = MakeCamera("LobbyCamera", lobby, new Vector3(0.0f, 6.0f, -12.0f), new Vector3(30.0f, 0.0f, 0.0f));
        lobbyCamera.gameObject.AddComponent<CameraLookAt>().target = cameraTarget;
        GameObject ground = Make("Ground", lobby, new Vector3(0.0f, -0.5f, 0.0f));
        // A 1 m thick box centred at y = -0.5 puts the ground's top face at y = 0, where the
        // player start and the NPCs stand.
        ground.AddComponent<BoxCollider>().size = new Vector3(30.0f, 1.0f, 30.0f);
        gameManager.m_PlayerStart = Make("PlayerStart", lobby, new Vector3(0.0f, 0.0f, -4.0f)).transform;

        // Match scene
        gameManager.m_MatchScene = Make("MatchScene", root);
        // BuildMatch also sets m_MatchCanvas, which Describe reads.
        BuildMatch(gameManager.m_MatchScene.transform);

        // Canvas: bubbles with their validate icons, ending and credits panels
        gameManager.m_SpeechBubbleGroup = MakeBubble("BubbleGroup");
        gameManager.m_ValidateIconGroup = MakeValidateIcon(gameManager.m_SpeechBubbleGroup);
        gameManager.m_SpeechBubbleMatch = MakeBubble("BubbleMatch");
        gameManager.m_ValidateIconMatch = MakeValidateIcon(gameManager.m_SpeechBubbleMatch);

        gameManager.m_EndingPanel = Make("Ending", m_Canvas.transform);
        gameManager.m_EndingWinPanel = Make("Win", gameManager.m_EndingPanel.transform);
        // The {TALK_COUNT_...} names match the variables that MakeInteraction's IncrementVariable
        // actions count.
        MakeScrollingText("Text", Make("Body", gameManager.m_EndingWinPanel.transform).transform, 40,
            "Three wins in three matches: you are the champion of the tournament!\nTalks in the lobby: Yann {TALK_COUNT_YANN}, Sophie {TALK_COUNT_SOPHIE}, Dallas {TALK_COUNT_DALLAS}.");
        gameManager.m_EndingLosePanel = Make("Lose", gameManager.m_EndingPanel.transform);
        MakeScrollingText("Text", Make("Body", gameManager.m_EndingLosePanel.transform).transform, 40,
            "The tournament is over for you. Better luck next time!\nTalks in the lobby: Yann {TALK_COUNT_YANN}, Sophie {TALK_COUNT_SOPHIE}, Dallas {TALK_COUNT_DALLAS}.");

        gameManager.m_CreditsPanelGroup = MakeCredits("CreditsGroup");
        gameManager.m_CreditsPanelMatch = MakeCredits("CreditsMatch");
        // Two entries, group first and then match, each taken from the Animator that MakeCredits
        // added.
        m_CreditsAnimators = new Animator[] { gameManager.m_CreditsPanelGroup.GetComponent<Animator>(), gameManager.m_CreditsPanelMatch.GetComponent<Animator>() };
        // Timers start at zero for every credits panel.
        m_CreditsTimers = new float[m_CreditsAnimators.Length];

        // The game's own lines
        Transform actions = Make("Actions", gameManager.transform).transform;
        gameManager.m_GroupIntroAction = MakeLine("GroupIntro", actions, E_ActorTemplate.Player, "First round done! Let's talk with the others before the next match.");
        gameManager.m_TournamentStartAction = MakeLine("TournamentStart", actions, E_ActorTemplate.Opponent, "Warm-up is over. Now the tournament begins!");
        gameManager.m_MatchStartAction = MakeLine("MatchStart", actions, E_ActorTemplate.Opponent, "Enough chatting. See you at the table!");
        gameManager.m_MatchStartFinalsAction = MakeLine("MatchStartFinals", actions, E_ActorTemplate.Opponent, "The final awaits. Give it all you've got!");
        gameManager.m_TournamentEndAction = MakeLine("TournamentEnd", actions, E_ActorTemplate.Winner, "The cup is mine! What a tournament!");
        gameManager.m_DallasMeltdownAction = MakeLine("DallasMeltdown", actions, E_ActorTemplate.Dallas, "Talk, talk, talk... I can't take it anymore. I quit!");
        gameManager.m_YannMeltdownAction = MakeLine("YannMeltdown", actions, E_ActorTemplate.Yann, "This is not how it was supposed to end. I quit!");

        // Characters: a lobby player prefab and an NPC interaction each
        Transform prefabs = Make("Prefabs", root).transform;
        // The prefab holder is inactive, so the templates under it never run on their own.
        prefabs.gameObject.SetActive(false);
        // characters, npcPositions and npcLines are parallel arrays indexed by the same i, so the
        // last two need at least as many entries as characters.
        Character.E_Character[] characters = { Character.E_Character.Yann, Character.E_Character.Sophie, Character.E_Character.Dallas };
        Vector3[] npcPositions = { new Vector3(-5.0f, 0.0f, 2.0f), new Vector3(0.0f, 0.0f, 4.0f), new Vector3(5.0f, 0.0f, 2.0f) };
        string[] npcLines =
        {
            "Yann: I have won this cup three times. Don't get your hopes up.",
            "Sophie: Keep your eyes on the ball and press at the right time.",
            "Dallas: Did you see my last smash? Nobody can return that!",
        };
        gameManager.m_CharacterData = new GameManager.CharacterData[characters.Length];
        for (int i = 0; i < characters.Length; ++i)
        {
            GameManager.CharacterData data = new GameManager.CharacterData();
            data.m_Character = characters[i];
            data.m_Prefab = MakePlayerPrefab(characters[i], prefabs, cameraTarget);
            data.m_Interaction = MakeInteraction(characters[i], lobby, npcPositions[i], npcLines[i]);
            gameManager.m_CharacterData[i] = data;
        }

        // Activating the root wakes every component built above at once.
        m_Root.SetActive(true);
    }

    private void BuildAudio(Transform root)
    {
        m_AudioManager = Make("AudioManager", root);
        m_AudioManager.AddComponent<AudioManager>();
        // The three loops are the music that Describe can list; the two short clips are one-shots.
        MakeSound("BattleLoop", 8.0f, true);
        MakeSound("BattleWinLoop", 8.0f, true);
        MakeSound("LobbyLoop", 8.0f, true);
        MakeSound("BallBounce", 0.2f, false);
        MakeSound("BallHit", 0.2f, false);
    }

    private void MakeSound(string name, float length, bool loop)
    {
        AudioSource source = Make(name, m_AudioManager.transform).AddComponent<AudioSource>();
        // Mono at 8000 Hz, so 8 s gives 64000 samples and 0.2 s gives 1600.
        source.clip = AudioClip.Create(name, Mathf.RoundToInt(length * 8000), 1, 8000, false); // silent placeholder
        source.loop = loop;
    }

    private void BuildMatch(Transform match)
    {
        PingPongMatch pingPong = Make("PingPong", match).AddComponent<PingPongMatch>();
        MakeCamera("MatchCamera", match, new Vector3(0.0f, 3.0f, -5.0f), new Vector3(25.0f, 0.0f, 0.0f));

        // Table along x: player 1 at -x, player 2 at +x (PingPongMatch puts player 1 at the p2-anchor and P2_ points)
        pingPong.m_TableVisuals = Make("TableVisuals", match).transform;
        // The anchors sit at ±1.37, half the table's 2.74 length, and the L/R points are mirrored
        // in z between the two sides.
        Make("p1-anchor", pingPong.m_TableVisuals, new Vector3(1.37f, 0.0f, 0.0f));
        Make("p2-anchor", pingPong.m_TableVisuals, new Vector3(-1.37f, 0.0f, 0.0f));
        Make("P1_M", pingPong.m_TableVisuals, new Vector3(1.5f, 1.0f, 0.0f));
        Make("P1_L", pingPong.m_TableVisuals, new Vector3(1.5f, 1.0f, -0.5f));
        Make("P1_R", pingPong.m_TableVisuals, new Vector3(1.5f, 1.0f, 0.5f));
        Make("P2_M", pingPong.m_TableVisuals, new Vector3(-1.5f, 1.0f, 0.0f));
        Make("P2_L", pingPong.m_TableVisuals, new Vector3(-1.5f, 1.0f, 0.5f));
        Make("P2_R", pingPong.m_TableVisuals, new Vector3(-1.5f, 1.0f, -0.5f));

        pingPong.m_Table = Make("Table", match, new Vector3(0.0f, 0.74f, 0.0f)).transform;
        // The box is 0.04 thick and centred at 0.74, so the table top is at 0.76.
        pingPong.m_Table.gameObject.AddComponent<BoxCollider>().size = new Vector3(2.74f, 0.04f, 1.525f);
        pingPong.m_Net = Make("Net", match, new Vector3(0.0f, 0.835f, 0.0f)).transform;
        // The net is 0.15 high and centred at 0.835, so it spans 0.76 to 0.91 and rests on the
        // table top; at 1.83 it is wider than the table's 1.525.
        pingPong.m_Net.gameObject.AddComponent<BoxCollider>().size = new Vector3(0.02f, 0.15f, 1.83f);
        pingPong.m_PlayersTableDistance = 0.6f;

        GameObject ball = Make("Ball", match, new Vector3(0.0f, 1.0f, 0.0f));
        // A kinematic body is not moved by physics, so only code moves the ball.
        ball.AddComponent<Rigidbody>().isKinematic = true;
        ball.AddComponent<SphereCollider>().radius = 0.02f;
        ball.AddComponent<ParticleSystem>();
        ball.AddComponent<TrailRenderer>();
        pingPong.m_Ball = ball.transform;
        pingPong.m_BaseSpeedCoeff = 0.5f;

        // The speech anchors sit 2 m out on each side, 2.2 m up, with player 1's anchor on the -x
        // side.
        pingPong.m_SpeechAnchorPlayer1 = Make("SpeechAnchor1", match, new Vector3(-2.0f, 2.2f, 0.0f)).transform;
        pingPong.m_SpeechAnchorPlayer2 = Make("SpeechAnchor2", match, new Vector3(2.0f, 2.2f, 0.0f)).transform;

        m_MatchCanvas = Make("MatchCanvas", match);
        m_MatchCanvas.AddComponent<RectTransform>();
        m_MatchCanvas.AddComponent<Canvas>();
        // These texts start empty and sit directly on the match canvas, so Describe labels them by
        // their own names.
        pingPong.m_TitleText = MakeText("Title", m_MatchCanvas.transform, 0, string.Empty);
        pingPong.m_ScoreTexts = new Text[] { MakeText("Score1", m_MatchCanvas.transform, 0, string.Empty), MakeText("Score2", m_MatchCanvas.transform, 0, string.Empty), MakeText("Score3", m_MatchCanvas.transform, 0, string.Empty) };
        pingPong.m_TimingTextPlayer1 = MakeText("TimingPlayer1", m_MatchCanvas.transform, 0, string.Empty);
        pingPong.m_TimingTextPlayer2 = MakeText("TimingPlayer2", m_MatchCanvas.transform, 0, string.Empty);

        // Each row is early window, late window, gauge score, speed coefficient, height
        // coefficient and colour; the windows widen from 0.06 to 0.45/1.0 while the gauge score
        // falls from 1.0 to -100.
        pingPong.m_BallTimings = new PingPongMatch.BallTimingData[]
        {
            MakeTiming(0.06f, 0.06f, 1.0f, 1.3f, 0.8f, Color.green),
            MakeTiming(0.15f, 0.15f, 0.5f, 1.0f, 1.0f, Color.yellow),
            MakeTiming(0.3f, 0.3f, -0.5f, 0.8f, 1.3f, Color.red),
            MakeTiming(0.45f, 1.0f, -100.0f, 1.0f, 1.0f, Color.white),
        };
        // Gauge thresholds of +2 and -2.
        pingPong.m_PointGaugeWin = 2.0f;
        pingPong.m_PointGaugeLose = -2.0f;
        // Two volley steps: 2 volleys give ×1.5 and 4 give ×2.0.
        pingPong.m_VolleyMultipliers = new PingPongMatch.VolleyMultiplier[] { MakeVolley(2, 1.5f), MakeVolley(4, 2.0f) };

        // Training uses a win score of 1 and one set, regular matches a win score of 2 and one
        // set, and the final a win score of 2 over three sets.
        pingPong.m_TrainingMatchSettings.m_WinGameScore = 1;
        pingPong.m_TrainingMatchSettings.m_NumSets = 1;
        pingPong.m_RegularMatchSettings.m_WinGameScore = 2;
        pingPong.m_RegularMatchSettings.m_NumSets = 1;
        pingPong.m_FinalMatchSettings.m_WinGameScore = 2;
        pingPong.m_FinalMatchSettings.m_NumSets = 3;

        // Opponents' timing weights, regular then final, for Excellent, Good, Poor, Missed
        Transform prefabs = Make("MatchPrefabs", match).transform;
        prefabs.gameObject.SetActive(false);
        pingPong.m_CharacterSettings = new PingPongMatch.CharacterSettings[]
        {
            MakeCharacterSettings("Yann", prefabs, new float[] { 3, 3, 2, 1 }, new float[] { 4, 3, 2, 0.5f }),
            MakeCharacterSettings("Sophie", prefabs, new float[] { 2, 3, 3, 1 }, new float[] { 3, 3, 2, 1 }),
            MakeCharacterSettings("Dallas", prefabs, new float[] { 1, 3, 3, 2 }, new float[] { 2, 3, 3, 1 }),
        };
    }

    private void BuildBarks(Transform root)
    {
        BarkManager barkManager = Make("BarkManager", root).AddComponent<BarkManager>();
        Transform barks = barkManager.transform;
        // Each bark stays up for 1 s.
        barkManager.m_SpeechDuration = 1.0f;

        // Two bark bubbles, each made by MakeBubble on m_Canvas and left inactive.
        barkManager.m_SpeechData = new BarkManager.SpeechData[2];
        for (int i = 0; i < barkManager.m_SpeechData.Length; ++i)
        {
            barkManager.m_SpeechData[i] = new BarkManager.SpeechData();
            barkManager.m_SpeechData[i].m_SpeechBubble = MakeBubble("BarkBubble" + (i + 1));
        }

        // Excellent and Missed barks always play, while Good and Poor have a 0.5 skip chance.
        barkManager.m_BallTimingBarks = new BarkManager.BallTimingBarksData[]
        {
            MakeTimingBarks(barks, PingPongMatch.E_BallTiming.Excellent, 0.0f, "Take that!", "Perfect!", "Boom!"),
            MakeTimingBarks(barks, PingPongMatch.E_BallTiming.Good, 0.5f, "Not bad.", "Nice one.", "Got it!"),
            MakeTimingBarks(barks, PingPongMatch.E_BallTiming.Poor, 0.5f, "Hmm...", "Oops!", "Whoa!"),
            MakeTimingBarks(barks, PingPongMatch.E_BallTiming.Missed, 0.0f, "What?!", "Oh no!", "No way!"),
        };
        // Each won/lost array is read at indexes 0 to 2, in Yann, Sophie, Dallas order, so it
        // needs at least three lines.
        barkManager.m_EndOfPointBarks = MakeResultBarks(barks, "Point", 0.5f, new string[] { "As expected.", "Point for me!", "Too easy!" }, new string[] { "Lucky shot.", "I'll get the next one.", "Whatever!" });
        barkManager.m_EndOfSetBarks = MakeResultBarks(barks, "Set", 0.0f, new string[] { "That set is mine.", "One set closer!", "Set for Dallas!" }, new string[] { "Just warming up.", "Next set is mine.", "Rigged!" });
        barkManager.m_EndOfMatchBarks = MakeResultBarks(barks, "Match", 0.0f, new string[] { "A fine match.", "Good game!", "Dallas wins again!" }, new string[] { "Impossible...", "Well played.", "I want a rematch!" });
    }

    private BarkManager.BallTimingBarksData MakeTimingBarks(Transform parent, PingPongMatch.E_BallTiming timing, float skipChance, string yann, string sophie, string dallas)
    {
        BarkManager.BallTimingBarksData data = new BarkManager.BallTimingBarksData();
        data.m_BallTiming = timing;
        // The group object is named after the timing value, for example "Excellent".
        data.m_Barks = MakeBarkLines(timing.ToString(), parent, yann, sophie, dallas);
        data.m_SkipBarksChance = skipChance;
        return data;
    }

    private BarkManager.ResultBarksData MakeResultBarks(Transform parent, string name, float skipChance, string[] won, string[] lost)
    {
        BarkManager.ResultBarksData data = new BarkManager.ResultBarksData();
        // Names the groups, for example "PointWon" and "PointLost".
        data.m_BarksWon = MakeBarkLines(name + "Won", parent, won[0], won[1], won[2]);
        data.m_BarksLost = MakeBarkLines(name + "Lost", parent, lost[0], lost[1], lost[2]);
        data.m_SkipBarksChance = skipChance;
        return data;
    }

    // A child per character, named after it, holding its bark lines.
    private Transform MakeBarkLines(string name, Transform parent, string yann, string sophie, string dallas)
    {
        Transform barks = Make(name, parent).transform;
        // Bark lines use the Custom template and sit under a child named after their character.
        MakeLine("Line", Make("Yann", barks).transform, E_ActorTemplate.Custom, yann);
        MakeLine("Line", Make("Sophie", barks).transform, E_ActorTemplate.Custom, sophie);
        MakeLine("Line", Make("Dallas", barks).transform, E_ActorTemplate.Custom, dallas);
        return barks;
    }

    private SimpleController MakePlayerPrefab(Character.E_Character character, Transform prefabs, Transform cameraTarget)
    {
        GameObject player = Make(character + "Player", prefabs);
        // Tag "Player" and layer 8 are set on the body object itself, not on its children.
        player.tag = "Player";
        player.layer = 8;
        // The stand-in has no collision response: the body rests on the ground by the controller's snapping,
        // which turns gravity on when no ground is under it.
        player.AddComponent<Rigidbody>().useGravity = false;
        player.AddComponent<CapsuleCollider>().center = new Vector3(0.0f, 1.0f, 0.0f);
        SimpleController controller = player.AddComponent<SimpleController>();
        controller.m_CameraTarget = cameraTarget;
        CharacterAnimation animation = player.AddComponent<CharacterAnimation>();
        animation.m_Visuals = Make("Visuals", player.transform).transform;
        animation.m_Visuals.gameObject.AddComponent<Animator>();
        // A head anchor 2.2 m up; Speaker projects it to match a bubble to this character.
        player.AddComponent<DialogAnchor>().m_Anchor = Make("Head", player.transform, new Vector3(0.0f, 2.2f, 0.0f)).transform;
        return controller;
    }

    // The NPC: a trigger, its talk icon and a talk that counts: Sequence(DialogLine, IncrementVariable).
    private GameObject MakeInteraction(Character.E_Character character, Transform lobby, Vector3 position, string line)
    {
        GameObject npc = Make(character.ToString(), lobby, position);
        BoxCollider trigger = npc.AddComponent<BoxCollider>();
        trigger.isTrigger = true;
        trigger.center = new Vector3(0.0f, 1.0f, 0.0f);
        // A 3×2×3 trigger centred 1 m up spans y 0 to 2 and ±1.5 m around the NPC.
        trigger.size = new Vector3(3.0f, 2.0f, 3.0f);
        npc.AddComponent<DialogAnchor>().m_Anchor = Make("Head", npc.transform, new Vector3(0.0f, 2.2f, 0.0f)).transform;

        Interaction interaction = npc.AddComponent<Interaction>();
        // The icon sits 0.4 m above the head anchor; Describe reports whether it is active.
        interaction.m_Icon = Make("TalkIcon", npc.transform, new Vector3(0.0f, 2.6f, 0.0f));
        Sequence talk = Make("Talk", npc.transform).AddComponent<Sequence>();
        MakeLine("Line", talk.transform, ActorTemplate(character), line);
        IncrementVariable count = Make("Count", talk.transform).AddComponent<IncrementVariable>();
        // For example, Sophie gives "TALK_COUNT_SOPHIE", the name used in the ending texts.
        count.m_VariableName = "TALK_COUNT_" + character.ToString().ToUpper();
        interaction.m_Action = talk;
        return npc;
    }

    private static E_ActorTemplate ActorTemplate(Character.E_Character character)
    {
        // Matches by name, and Enum.Parse throws ArgumentException if the character's name is not
        // a member of E_ActorTemplate.
        return (E_ActorTemplate)System.Enum.Parse(typeof(E_ActorTemplate), character.ToString());
    }

    private PingPongMatch.CharacterSettings MakeCharacterSettings(string name, Transform prefabs, float[] regular, float[] final)
    {
        PingPongMatch.CharacterSettings settings = new PingPongMatch.CharacterSettings();
        settings.m_Prefab = Make(name, prefabs);
        settings.m_Prefab.AddComponent<Animator>();
        // One TimingChance per regular weight, and final is read at the same indexes, so it must
        // be at least as long as regular.
        settings.m_TimingChances = new PingPongMatch.CharacterSettings.TimingChance[regular.Length];
        for (int i = 0; i < regular.Length; ++i)
        {
            settings.m_TimingChances[i] = new PingPongMatch.CharacterSettings.TimingChance();
            settings.m_TimingChances[i].m_WeightRegular = regular[i];
            settings.m_TimingChances[i].m_WeightFinal = final[i];
        }
        return settings;
    }

    private static PingPongMatch.BallTimingData MakeTiming(float early, float late, float gaugeScore, float speed, float height, Color color)
    {
        PingPongMatch.BallTimingData timing = new PingPongMatch.BallTimingData();
        timing.m_EarlyTimeMax = early;
        timing.m_LateTimeMax = late;
        timing.m_GaugeScore = gaugeScore;
        timing.m_BallSpeedCoeff = speed;
        timing.m_BallHeightCoeff = height;
        timing.m_TextColor = color;
        return timing;
    }

    private static PingPongMatch.VolleyMultiplier MakeVolley(int volleyCount, float multiplier)
    {
        PingPongMatch.VolleyMultiplier volley = new PingPongMatch.VolleyMultiplier();
        volley.m_VolleyCount = volleyCount;
        volley.m_Multiplier = multiplier;
        return volley;
    }

    private DialogLine MakeLine(string name, Transform parent, E_ActorTemplate template, string text)
    {
        DialogLine line = Make(name, parent).AddComponent<DialogLine>();
        line.m_ActorTemplate = template;
        line.m_Text = text;
        return line;
    }

    // A bubble: root, layout body, scrolling text.
    private GameObject MakeBubble(string name)
    {
        // Bubbles are parented to m_Canvas and left inactive (see below) until shown.
        GameObject bubble = Make(name, m_Canvas.transform);
        bubble.AddComponent<RectTransform>();
        bubble.AddComponent<ContentSizeFitter>();
        GameObject body = Make("Body", bubble.transform);
        body.AddComponent<RectTransform>();
        body.AddComponent<HorizontalLayoutGroup>();
        // Bubble text gets a width of 30.
        MakeScrollingText("Text", body.transform, 30, string.Empty);
        bubble.SetActive(false);
        return bubble;
    }

    // The validate icon sits in the bubble's corner.
    private static GameObject MakeValidateIcon(GameObject bubble)
    {
        GameObject validateIcon = Make("ValidateIcon", bubble.transform);
        validateIcon.AddComponent<RectTransform>();
        validateIcon.SetActive(false);
        return validateIcon;
    }

    private GameObject MakeCredits(string name)
    {
        GameObject credits = Make(name, m_Canvas.transform);
        credits.AddComponent<Animator>();
        // The text sits directly under the panel, so Describe labels it with the panel's name,
        // such as "CreditsGroup".
        MakeText("Text", credits.transform, 0, "CREDITS | A table-tennis tournament | Thanks for playing!");
        credits.SetActive(false);
        return credits;
    }

    private ScrollingText MakeScrollingText(string name, Transform parent, int width, string text)
    {
        Text uiText = MakeText(name, parent, width, text);
        ScrollingText scrollingText = uiText.gameObject.AddComponent<ScrollingText>();
        // Delay of 0.03 for the scrolling text.
        scrollingText.m_Delay = 0.03f;
        return scrollingText;
    }

    private static Text MakeText(string name, Transform parent, int width, string text)
    {
        GameObject go = Make(name, parent);
        // Only the width is set and the height stays 0; a width of 0 is used for the match texts.
        go.AddComponent<RectTransform>().sizeDelta = new Vector2(width, 0.0f);
        Text uiText = go.AddComponent<Text>();
        uiText.text = text;
        return uiText;
    }

    private static Camera MakeCamera(string name, Transform parent, Vector3 position, Vector3 eulerAngles)
    {
        GameObject go = Make(name, parent, position);
        // All three cameras carry the MainCamera tag, so Camera.main, and with it Speaker, uses
        // whichever one is active and enabled first.
        go.tag = "MainCamera";
        go.transform.eulerAngles = eulerAngles;
        return go.AddComponent<Camera>();
    }

    private static GameObject Make(string name, Transform parent)
    {
        return Make(name, parent, Vector3.zero);
    }

    private static GameObject Make(string name, Transform parent, Vector3 localPosition)
    {
        GameObject go = new GameObject(name);
        // worldPositionStays is false, so the local position set next is relative to the parent.
        go.transform.SetParent(parent, false);
        go.transform.localPosition = localPosition;
        return go;
    }
}
