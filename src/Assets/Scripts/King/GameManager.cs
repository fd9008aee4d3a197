/*
 * Runs the game's top-level flow as a state machine over E_State: player select, the group scene,
 * the match scene, then ending, credits and restart. Update dispatches on the current state. Each
 * Wait state ticks the chosen m_WaitAction every frame until it reports done, then moves on.
 * OnMatchFinished asks TournamentManager what comes next, and certain results or talk counts
 * divert to a special action that leads straight to the credits. Player movement and interactions
 * are locked through a counted FreezePlayer/UnfreezePlayer pair. A new player controller is
 * created for each group scene and destroyed when a match starts, and scenes are switched by
 * toggling three root GameObjects.
 */
using UnityEngine;
using System.Collections;
using Action;

public class GameManager : MonoBehaviour
{
    /// <summary>
    /// Assigned in Awake so other scripts can reach this component.
    /// </summary>
    public static GameManager ms_Instance;

    public Transform m_PlayerStart;

    /// <summary>
    /// Passed to GamePhysics on entering the group scene; m_MatchGravityCoeff is used on entering a
    /// match.
    /// </summary>
    public float m_GroupGravityCoeff = 1.0f;
    public float m_MatchGravityCoeff = 1.0f;

    [System.Serializable]
    public class CharacterData
    {
        public Character.E_Character m_Character;
        public SimpleController m_Prefab;
        public GameObject m_Interaction;
        /// <summary>
        /// Replaced on every FinishPlayerSelect; the previous clone is destroyed first.
        /// </summary>
        public GameObject m_InteractionInstance;
    }
    public CharacterData[] m_CharacterData;

    public GameObject m_PlayerSelectScene;
    public GameObject m_GroupScene;
    public GameObject m_MatchScene;

    /// <summary>
    /// Captured in Awake so each group visit can put the camera back where it started.
    /// </summary>
    private Vector3 m_GroupSceneCameraPos;
    private Quaternion m_GroupSceneCameraRot;

    public GameObject m_SpeechBubbleGroup;
    public GameObject m_ValidateIconGroup;
    public GameObject m_SpeechBubbleMatch;
    public GameObject m_ValidateIconMatch;

    [HideInInspector]
    public SimpleController m_PlayerController;
    private SimpleController m_PlayerPrefab;

    /// <summary>
    /// Wider screens are scaled down to this width in Awake, keeping their aspect ratio.
    /// </summary>
    private int m_MaxScreenWidth = 1280;

    private enum E_State
    {
        Idle,
        PlayerSelect,
        WaitGroup,
        Group,
        WaitMatch,
        Match,
        WaitEnd,
        WaitCredits,
        Credits,
        WaitRestart,
    }
    private E_State m_State = E_State.Idle;

    /// <summary>
    /// Nesting count: only the 0 to 1 step and the step back to 0 touch the controller and
    /// interactions.
    /// </summary>
    private int m_FreezePlayerStack = 0;

    public Character.E_Character m_MatchPlayer;
    public Character.E_Character m_MatchOpponent;

    /// <summary>
    /// Talk points needed per match start and the total already spent; see UpdateGroupScene.
    /// </summary>
    private float m_NeededInteractionPoints = 3.0f;
    private float m_UsedInteractionPoints = 0.0f;

    public Action.Action m_GroupIntroAction;
    public Action.Action m_TournamentStartAction;
    public Action.Action m_MatchStartAction;
    public Action.Action m_MatchStartFinalsAction;
    public Action.Action m_TournamentEndAction;
    public Action.Action m_DallasMeltdownAction;
    public Action.Action m_YannMeltdownAction;
    /// <summary>
    /// Action ticked by the Wait states and switched before each of them starts.
    /// </summary>
    private Action.Action m_WaitAction;

    public GameObject m_EndingPanel;
    public GameObject m_EndingWinPanel;
    public GameObject m_EndingLosePanel;
    public GameObject m_CreditsPanelGroup;
    public GameObject m_CreditsPanelMatch;

    /// <summary>
    /// True after a selection step until every controller's horizontal input is back at zero, so a
    /// held stick moves one step only.
    /// </summary>
    private bool m_PlayerSelectWait = false;

    private ControllerInfo[] m_Controllers;

    void Awake()
    {
        ms_Instance = this;

        if (Screen.width > m_MaxScreenWidth)
        {
            int width = m_MaxScreenWidth;
            // Multiplying before dividing keeps integer precision: 1920x1080 becomes 1280 by
            // 1080*1280/1920 = 720.
            int height = Screen.height * m_MaxScreenWidth / Screen.width;
            Screen.SetResolution(width, height, Screen.fullScreen);
        }

        m_PlayerController = null;
        m_PlayerSelectScene.SetActive(true);
        m_GroupScene.SetActive(false);
        m_MatchScene.SetActive(false);

        int controllerCount = InputManager.GetNumAvailableControllers();
        // The controller list is built once here and later handed to each new player controller.
        m_Controllers = new ControllerInfo[controllerCount];
        for (int controllerIndex = 0; controllerIndex < controllerCount; ++controllerIndex)
        {
            m_Controllers[controllerIndex] = InputManager.GetNextAvailableController();
        }

        // Save camera transform
        Camera camera = m_GroupScene.GetComponentInChildren<Camera>();
        m_GroupSceneCameraPos = camera.transform.position;
        m_GroupSceneCameraRot = camera.transform.rotation;
    }

    private void Start()
    {
        // Done in Start rather than Awake so the other managers' Awake calls have run and their
        // ms_Instance fields are set.
        OnGameStart();
    }

    void Update()
    {
        // Esc: quit game
        if (Input.GetKeyDown("escape"))
        {
            Application.Quit();
        }

        if (m_State == E_State.Group)
        {
            UpdateGroupScene();
        }
        else if (m_State == E_State.PlayerSelect)
        {
            UpdatePlayerSelect();
        }
        else if (m_State == E_State.WaitEnd)
        {
            // WaitEnd and WaitCredits differ only in what follows their action: the ending scene
            // or the credits.
            if (m_WaitAction.UpdateAction())
            {
                StartEndingScene();
            }
        }
        else if (m_State == E_State.WaitCredits)
        {
            if (m_WaitAction.UpdateAction())
            {
                OnGameEnd();
            }
        }
        else if (m_State == E_State.Credits)
        {
            // The credits panel to watch depends on which scene is active; an Animator state
            // tagged "done" on layer 0 ends the wait.
            if (m_GroupScene.activeSelf)
            {
                // Wait for end of scroll
                Animator animator = m_CreditsPanelGroup.GetComponent<Animator>();
                if (animator.GetCurrentAnimatorStateInfo(0).IsTag("done"))
                {
                    m_State = E_State.WaitRestart;
                }
            }
            else
            {
                // Wait for end of scroll
                Animator animator = m_CreditsPanelMatch.GetComponent<Animator>();
                if (animator.GetCurrentAnimatorStateInfo(0).IsTag("done"))
                {
                    m_State = E_State.WaitRestart;
                }
            }
        }
        else if (m_State == E_State.WaitRestart)
        {
            // Wait for player input
            if (IsPlayerActionTriggered())
            {
                OnGameStart();
            }
        }
        else if (m_State == E_State.WaitGroup)
        {
            if (m_WaitAction.UpdateAction())
            {
                UnfreezePlayer();
                m_State = E_State.Group;
            }
        }
        else if (m_State == E_State.WaitMatch)
        {
            if (m_WaitAction.UpdateAction())
            {
                // After a Training match no group scene was built and the controller is null;
                // otherwise this balances the freeze taken in UpdateGroupScene.
                if (null != m_PlayerController)
                {
                    UnfreezePlayer();
                }
                OnMatchStart();
            }
        }
    }

    /// <summary>
    /// Clears everything a finished run leaves behind: panels, freeze count, spent talk points and
    /// the talk counters.
    /// </summary>
    private void OnGameStart()
    {
        m_EndingPanel.SetActive(false);
        m_CreditsPanelGroup.SetActive(false);
        m_CreditsPanelMatch.SetActive(false);

        m_FreezePlayerStack = 0;
        InteractionManager.ms_Instance.m_DisableInteractions = false;
        m_UsedInteractionPoints = 0.0f;

        // Reset all count
        GameVariables.ms_Instance.SetValue(GameVariables.E_Var.TALK_COUNT_SELF, 0.0f);
        GameVariables.ms_Instance.SetValue(GameVariables.E_Var.TALK_COUNT_YANN, 0.0f);
        GameVariables.ms_Instance.SetValue(GameVariables.E_Var.TALK_COUNT_SOPHIE, 0.0f);
        GameVariables.ms_Instance.SetValue(GameVariables.E_Var.TALK_COUNT_DALLAS, 0.0f);

        StartPlayerSelect();
    }

    public void OnGameEnd()
    {
        // Both credit panels are turned on; Update only polls the one in the active scene.
        m_CreditsPanelGroup.SetActive(true);
        m_CreditsPanelMatch.SetActive(true);

        m_State = E_State.Credits;
    }

    public void OnMatchStart()
    {
        StartMatchScene();
    }

    public void OnMatchFinished(bool playerWon, int setCount)
    {
        // Read before notifying TournamentManager, so the later checks use the type of the match
        // just played.
        TournamentManager.E_Match oldMatchType = TournamentManager.ms_Instance.GetMatchType();

        TournamentManager.ms_Instance.OnMatchFinished(playerWon);

        // Results are ignored unless a match is in progress.
        if (m_State == E_State.Match)
        {
            // End of match
            if (TournamentManager.ms_Instance.IsTournamentDone())
            {
                // End of tournament
                bool endGame = false;
                // When the player is the Yann value: ending any match other than the Finals ends
                // the game early, and in the Finals a setCount below 3 also does; a setCount of 3
                // goes on to the normal ending.
                if (m_MatchPlayer == Character.E_Character.Yann)
                {
                    if (oldMatchType != TournamentManager.E_Match.Finals)
                    {
                        // Lose
                        endGame = true;
                    }
                    else if (setCount < 3)
                    {
                        // 3-0 > 2-1
                        endGame = true;
                    }
                }
                else if (m_MatchOpponent == Character.E_Character.Yann)
                {
                    if (playerWon && setCount < 3)
                    {
                        // 3-0 < 3-1 < 3-2
                        endGame = true;
                    }
                }

                if (endGame)
                {
                    // End game
                    m_WaitAction = m_YannMeltdownAction;
                    m_State = E_State.WaitCredits;
                    m_WaitAction.StartAction();
                }
                else
                {
                    // Return to group scene and wait until either the player start the match or a waiting time is passed
                    StartGroupScene();
                    FreezePlayer();

                    // After the Finals, the Winner and Loser templates are bound to the player's
                    // controller and the opponent's clone before the tournament-end action plays.
                    if (oldMatchType == TournamentManager.E_Match.Finals)
                    {
                        if (playerWon)
                        {
                            ActorManager.ms_Instance.SetActor(E_ActorTemplate.Winner, m_MatchPlayer, m_PlayerController.gameObject);
                        }
                        else
                        {
                            ActorManager.ms_Instance.SetActor(E_ActorTemplate.Loser, m_MatchPlayer, m_PlayerController.gameObject);
                        }
                        foreach (CharacterData characterData in m_CharacterData)
                        {
                            if (characterData.m_Character == m_MatchOpponent)
                            {
                                if (playerWon)
                                {
                                    ActorManager.ms_Instance.SetActor(E_ActorTemplate.Loser, m_MatchOpponent, characterData.m_InteractionInstance);
                                }
                                else
                                {
                                    ActorManager.ms_Instance.SetActor(E_ActorTemplate.Winner, m_MatchOpponent, characterData.m_InteractionInstance);
                                }
                                break;
                            }
                        }

                        m_WaitAction = m_TournamentEndAction;
                        m_State = E_State.WaitEnd;
                        m_WaitAction.StartAction();
                    }
                    else
                    {
                        StartEndingScene();
                    }
                }
            }
            else
            {
                // Get next opponent
                Character.E_Character oldOpponent = m_MatchOpponent;
                // The opponent is advanced here even when the branch below then ends the game.
                m_MatchOpponent = TournamentManager.ms_Instance.GetNextOpponent();

                // A Training match skips the group scene: after m_TournamentStartAction, WaitMatch
                // starts the next match directly.
                if (oldMatchType == TournamentManager.E_Match.Training)
                {
                    // Wait a short time before re-starting the match
                    m_WaitAction = m_TournamentStartAction;
                    m_State = E_State.WaitMatch;
                    m_WaitAction.StartAction();
                }
                else
                {
                    bool endGame = false;
                    // Early ending: the opponent just beaten was the Yann value, in the
                    // SecondRound, and exactly one match has been won.
                    if (oldOpponent == Character.E_Character.Yann)
                    {
                        if (oldMatchType == TournamentManager.E_Match.SecondRound)
                        {
                            // Dallas/Sophie's victory
                            if (TournamentManager.ms_Instance.GetMatchesWon() == 1)
                            {
                                if (playerWon)
                                {
                                    // End game
                                    endGame = true;
                                }
                            }
                        }           
                    }

                    if (endGame)
                    {
                        // End game
                        m_WaitAction = m_YannMeltdownAction;
                        m_State = E_State.WaitCredits;
                        m_WaitAction.StartAction();
                    }
                    else
                    {
                        // Load group scene
                        StartGroupScene();

                        // Only after the FirstRound does the intro action play; the player stays
                        // frozen until WaitGroup sees it finish.
                        if (oldMatchType == TournamentManager.E_Match.FirstRound)
                        {
                            // Wait for auto-start group scene action
                            m_WaitAction = m_GroupIntroAction;
                            m_State = E_State.WaitGroup;
                            FreezePlayer();
                            m_WaitAction.StartAction();
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// m_PlayerController must be non-null whenever the count goes from 0 to 1.
    /// </summary>
    public void FreezePlayer()
    {
        if ((++m_FreezePlayerStack) == 1)
        {
            m_PlayerController.m_FreezeMotion = true;
            InteractionManager.ms_Instance.m_DisableInteractions = true;
        }
    }

    public void UnfreezePlayer()
    {
        // For example, Freeze, Freeze (count 2), Unfreeze (1, still frozen), Unfreeze (0,
        // released); at zero the call releases again without going negative.
        if (m_FreezePlayerStack == 0 || (--m_FreezePlayerStack == 0))
        {
            m_PlayerController.m_FreezeMotion = false;
            InteractionManager.ms_Instance.m_DisableInteractions = false;
        }
    }

    public bool IsPlayerActionTriggered()
    {
        foreach (ControllerInfo controller in m_Controllers)
        {
            if (InputManager.IsAnyButtonDown(controller))
            {
                return true;
            }
        }
        return false;
    }
    
    /// <summary>
    /// The highlight starts on the Dallas value each time, and the battle music loop plays.
    /// </summary>
    private void StartPlayerSelect()
    {
        m_State = E_State.PlayerSelect;

        m_MatchPlayer = Character.E_Character.Dallas;

        m_PlayerSelectScene.SetActive(true);
        m_GroupScene.SetActive(false);
        m_MatchScene.SetActive(false);

        m_PlayerSelectWait = false;

        AudioManager.ms_Instance.PlaySoundWithTag("BattleLoop", "Music", 0.5f);
        AudioManager.ms_Instance.FadeOut("BattleWinLoop", 0.5f);
        AudioManager.ms_Instance.SetVolumeFactor("BattleLoop", 1.0f, -1.0f);
        AudioManager.ms_Instance.SetVolumeFactor("BattleWinLoop", 0.0f, -1.0f);
    }

    /// <summary>
    /// An action button confirms; otherwise the horizontal stick steps through the characters at
    /// most once per frame.
    /// </summary>
    private void UpdatePlayerSelect()
    {
        if (IsPlayerActionTriggered())
        {
            FinishPlayerSelect();
        }
        else
        {
            bool trigger = false;
            // Stays true only if no controller has any horizontal input during the wait, which
            // ends the wait.
            bool forceIdle = true;
            foreach (ControllerInfo controller in m_Controllers)
            {
                Vector2 inputDir = InputManager.GetLeftInputDir(controller);

                if (m_PlayerSelectWait) // Wait for idle state before next selct
                {
                    if (inputDir.x != 0.0f)
                    {
                        forceIdle = false;
                    }
                }
                else
                {
                    // Right steps Yann, Dallas, Sophie and back to Yann; left steps the other way;
                    // inputs between -0.1 and 0.1 are ignored.
                    if (inputDir.x > 0.1f)
                    {
                        // Next
                        if (m_MatchPlayer == Character.E_Character.Yann)
                        {
                            m_MatchPlayer = Character.E_Character.Dallas;
                        }
                        else if (m_MatchPlayer == Character.E_Character.Dallas)
                        {
                            m_MatchPlayer = Character.E_Character.Sophie;
                        }
                        else
                        {
                            m_MatchPlayer = Character.E_Character.Yann;
                        }
                        trigger = true;
                        break;
                    }
                    else if (inputDir.x <= -0.1f)
                    {
                        // Prev
                        if (m_MatchPlayer == Character.E_Character.Yann)
                        {
                            m_MatchPlayer = Character.E_Character.Sophie;
                        }
                        else if (m_MatchPlayer == Character.E_Character.Dallas)
                        {
                            m_MatchPlayer = Character.E_Character.Yann;
                        }
                        else
                        {
                            m_MatchPlayer = Character.E_Character.Dallas;
                        }
                        trigger = true;
                        break;
                    }
                }
            }

            if(forceIdle && m_PlayerSelectWait)
            {
                m_PlayerSelectWait = false;
            }

            if (trigger)
            {
                m_PlayerSelectWait = true;

                // The scene Animator gets a trigger named after the lowercased enum value, for
                // example "sophie"; this fires only if a CharacterData entry exists for that
                // character.
                foreach (CharacterData characterData in m_CharacterData)
                {
                    if (m_MatchPlayer == characterData.m_Character)
                    {
                        // Change animation
                        Animator sceneAnimator = m_PlayerSelectScene.GetComponent<Animator>();
                        sceneAnimator.SetTrigger(m_MatchPlayer.ToString().ToLower());

                        break;
                    }
                }

            }
        }
    }

    /// <summary>
    /// Rebuilds every character's group-scene clone, starts the tournament, and goes straight into
    /// the first match with no group scene before it.
    /// </summary>
    private void FinishPlayerSelect()
    {
        m_PlayerSelectScene.SetActive(false);

        foreach (CharacterData data in m_CharacterData)
        {
            if (null != data.m_InteractionInstance)
            {
                Destroy(data.m_InteractionInstance);
            }

            // Handle inactive interaction
            data.m_Interaction.SetActive(false);
            data.m_InteractionInstance = GameObject.Instantiate(data.m_Interaction);
            data.m_InteractionInstance.transform.position = data.m_Interaction.transform.position;
            data.m_InteractionInstance.transform.rotation = data.m_Interaction.transform.rotation;

            // NB: we can't set interaction as child of character as the control script does some action in OnEnable/OnDisable
            // thus making the set child of fail

            if (m_MatchPlayer == data.m_Character)
            {
                // On the same gameobject
                m_PlayerPrefab = data.m_Prefab;
                data.m_InteractionInstance.SetActive(false);
            }
            else
            {
                data.m_InteractionInstance.SetActive(true);
            }
        }

        TournamentManager.ms_Instance.OnTournamentBegin(m_MatchPlayer);
        m_MatchOpponent = TournamentManager.ms_Instance.GetNextOpponent();

        OnMatchStart();
    }

    /// <summary>
    /// Builds a new player controller at m_PlayerStart under the group scene, then binds every
    /// character's actor template and role.
    /// </summary>
    private void StartGroupScene()
    {
        m_State = E_State.Group;

        // Restore default camera
        Camera camera = m_GroupScene.GetComponentInChildren<Camera>();
        camera.transform.position = m_GroupSceneCameraPos;
        camera.transform.rotation = m_GroupSceneCameraRot;

        m_PlayerController = Instantiate(m_PlayerPrefab);
        m_PlayerController.m_Camera = camera;
        m_PlayerController.transform.position = m_PlayerStart.position;
        m_PlayerController.transform.rotation = m_PlayerStart.rotation;
        m_PlayerController.transform.parent = m_GroupScene.transform;
        m_PlayerController.gameObject.SetActive(true);
        m_PlayerController.m_Controllers = m_Controllers;

        if (0 < m_FreezePlayerStack)
        {
            m_PlayerController.m_FreezeMotion = false; // Will be freezed afterwards
        }

        GamePhysics.ms_Instance.SetGravityCoeff(m_GroupGravityCoeff);

        DialogLine.ms_DefaultSpeechBubble = m_SpeechBubbleGroup;
        DialogLine.ms_DefaultValidateIcon = m_ValidateIconGroup;

        // Each character gets its own template; the player's is bound to the controller and the
        // others' to their clones, each also taking the Opponent or Other role.
        foreach (CharacterData characterData in m_CharacterData)
        {
            E_ActorTemplate template = GetActorTemplate(characterData.m_Character);
            if (m_MatchPlayer == characterData.m_Character)
            {
                ActorManager.ms_Instance.SetActor(template, characterData.m_Character, m_PlayerController.gameObject);
            }
            else
            {
                ActorManager.ms_Instance.SetActor(template, characterData.m_Character, characterData.m_InteractionInstance);

                if (m_MatchOpponent == characterData.m_Character)
                {
                    ActorManager.ms_Instance.SetActor(E_ActorTemplate.Opponent, characterData.m_Character, characterData.m_InteractionInstance);
                }
                else
                {
                    ActorManager.ms_Instance.SetActor(E_ActorTemplate.Other, characterData.m_Character, characterData.m_InteractionInstance);
                }
            }
        }

        // The Player role is bound last, to the controller.
        ActorManager.ms_Instance.SetActor(E_ActorTemplate.Player, m_MatchPlayer, m_PlayerController.gameObject);

        m_GroupScene.SetActive(true);
        m_MatchScene.SetActive(false);

        AudioManager.ms_Instance.PlaySoundWithTag("LobbyLoop", "Music", 0.5f);
        AudioManager.ms_Instance.FadeOut("BattleWinLoop", 0.5f);
    }

    /// <summary>
    /// Runs every frame in the Group state, adding the talk counters in stages. Own talks of 4 or
    /// more trigger the Dallas meltdown action. Adding the Yann and Sophie counts to reach 5 or
    /// more does too, unless the player is the Dallas value. Otherwise the grand total minus spent
    /// points starts a match once it reaches 3. For example, counts 1, 1, 1, 0 give 3, so a match
    /// starts and 3 points are spent; the next match then needs a total of 6.
    /// </summary>
    private void UpdateGroupScene()
    {
        bool meltDown = false;
        float talkCount = 0.0f;

        talkCount += GameVariables.ms_Instance.GetValueFloat(GameVariables.E_Var.TALK_COUNT_SELF);
        if (talkCount >= 4.0f)
        {
            meltDown = true;
        }

        talkCount += GameVariables.ms_Instance.GetValueFloat(GameVariables.E_Var.TALK_COUNT_YANN);
        talkCount += GameVariables.ms_Instance.GetValueFloat(GameVariables.E_Var.TALK_COUNT_SOPHIE);
        if (m_MatchPlayer != Character.E_Character.Dallas && talkCount >= 5.0f)
        {
            meltDown = true;
        }

        talkCount += GameVariables.ms_Instance.GetValueFloat(GameVariables.E_Var.TALK_COUNT_DALLAS);
        talkCount -= m_UsedInteractionPoints;
        
        if (meltDown)
        {
            m_WaitAction = m_DallasMeltdownAction;
            m_State = E_State.WaitCredits;
            FreezePlayer();
            m_WaitAction.StartAction();
        }
        else
        {
            if (talkCount >= m_NeededInteractionPoints)
            {
                m_UsedInteractionPoints += m_NeededInteractionPoints;

                if (TournamentManager.ms_Instance.GetMatchType() == TournamentManager.E_Match.Finals)
                {
                    m_WaitAction = m_MatchStartFinalsAction;
                }
                else
                {
                    m_WaitAction = m_MatchStartAction;
                }
                m_State = E_State.WaitMatch;
                FreezePlayer();
                m_WaitAction.StartAction();
            }
        }
    }

    /// <summary>
    /// Binds the match actors to the PingPongMatch players after OnMatchBegin; the character not
    /// playing gets its template bound with no GameObject.
    /// </summary>
    private void StartMatchScene()
    {
        m_State = E_State.Match;

        GamePhysics.ms_Instance.SetGravityCoeff(m_MatchGravityCoeff);

        DialogLine.ms_DefaultSpeechBubble = m_SpeechBubbleMatch;
        DialogLine.ms_DefaultValidateIcon = m_ValidateIconMatch;

        m_GroupScene.SetActive(false);
        m_MatchScene.SetActive(true);

        if (null != m_PlayerController)
        {
            Destroy(m_PlayerController.gameObject);
            m_PlayerController = null;
        }

        PingPongMatch.ms_Instance.OnMatchBegin(m_MatchPlayer, m_MatchOpponent);

        foreach (CharacterData characterData in m_CharacterData)
        {
            E_ActorTemplate template = GetActorTemplate(characterData.m_Character);
            if (m_MatchPlayer == characterData.m_Character)
            {
                ActorManager.ms_Instance.SetActor(template, characterData.m_Character, PingPongMatch.ms_Instance.GetPlayer1());
            }
            else if (m_MatchOpponent == characterData.m_Character)
            {
                ActorManager.ms_Instance.SetActor(template, characterData.m_Character, PingPongMatch.ms_Instance.GetPlayer2());
            }
            else
            {
                ActorManager.ms_Instance.SetActor(template, Character.E_Character.Yann, null);
            }
        }

        ActorManager.ms_Instance.SetActor(E_ActorTemplate.Player, m_MatchPlayer, PingPongMatch.ms_Instance.GetPlayer1());
        ActorManager.ms_Instance.SetActor(E_ActorTemplate.Opponent, m_MatchOpponent, PingPongMatch.ms_Instance.GetPlayer2());
        // The Other, Winner and Loser roles are bound with no GameObject while a match runs.
        ActorManager.ms_Instance.SetActor(E_ActorTemplate.Other, Character.E_Character.Yann, null);
        ActorManager.ms_Instance.SetActor(E_ActorTemplate.Winner, Character.E_Character.Yann, null);
        ActorManager.ms_Instance.SetActor(E_ActorTemplate.Loser, Character.E_Character.Yann, null);

        AudioManager.ms_Instance.PlaySoundWithTag("BattleLoop", "Music", 0.5f);
        AudioManager.ms_Instance.FadeIn("BattleWinLoop", 0.5f);
        AudioManager.ms_Instance.SetVolumeFactor("BattleLoop", 1.0f, -1.0f);
        AudioManager.ms_Instance.SetVolumeFactor("BattleWinLoop", 0.0f, -1.0f);
    }
    
    void StartEndingScene()
    {
        // The state becomes Credits at once; OnGameEnd turns the credit panels on when ShowEnding
        // finishes.
        m_State = E_State.Credits;
        StartCoroutine(ShowEnding());
    }

    /// <summary>
    /// Shows the win panel only when exactly 3 matches were won, checks every 0.2 seconds until the
    /// text stops scrolling, waits 2 more seconds, then starts the credits.
    /// </summary>
    IEnumerator ShowEnding()
    {
        m_EndingPanel.SetActive(true);
        GameObject winLosePanel;
        if (TournamentManager.ms_Instance.GetMatchesWon() == 3)
        {
            m_EndingWinPanel.SetActive(true);
            m_EndingLosePanel.SetActive(false);
            winLosePanel = m_EndingWinPanel;
        }
        else
        {
            m_EndingWinPanel.SetActive(false);
            m_EndingLosePanel.SetActive(true);
            winLosePanel = m_EndingLosePanel;
        }
        ScrollingText scrollingText = winLosePanel.GetComponentInChildren<ScrollingText>();
        scrollingText.ResetText();
        while (scrollingText.IsScrolling())
        {
            yield return new WaitForSeconds(0.2f);
        }
        yield return new WaitForSeconds(2.0f);

        OnGameEnd();
    }

    private Action.E_ActorTemplate GetActorTemplate(Character.E_Character character)
    {
        switch(character)
        {
            case Character.E_Character.Yann: return Action.E_ActorTemplate.Yann;
            case Character.E_Character.Sophie: return Action.E_ActorTemplate.Sophie;
            case Character.E_Character.Dallas: return Action.E_ActorTemplate.Dallas;
        }
        // Any value outside the three cases maps to Custom.
        return Action.E_ActorTemplate.Custom;
    }
}
