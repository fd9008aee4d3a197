/*
 * Runs a single table-tennis match in which the ball follows scripted parabolic flights, not
 * physics, until a point ends. OnMatchBegin spawns both characters and calls OnServe. Update then
 * advances each flight through UpdateBallTimer and UpdateBallTarget, and every arrival at a target
 * feeds OnBallBounce, a small state machine that picks the next leg. Hit quality comes from input
 * timing for player 1 and from weighted random draws for player 2, and each rating pushes a shared
 * point gauge until one side is forced to hit into the net. Points roll up through OnScore,
 * OnRoundEnd and OnSetEnd, and each step waits for speech barks to finish before the next serve or
 * before the result reaches GameManager.
 */
using UnityEngine;
using UnityEngine.UI;

using System;
using System.Collections;
using System.Collections.Generic;

using Random = UnityEngine.Random;

public class PingPongMatch : MonoBehaviour
{
    public static PingPongMatch ms_Instance;

    //Ball
    public Transform m_Ball;
    Rigidbody m_BallRigidBody;

    /// <summary>
    /// World-space radius of the ball, used to rest bounce targets on the table top and to offset
    /// the net target.
    /// </summary>
    float m_BallRadius;

    /// <summary>
    /// Multiplies the gravity of every flight; a stronger gravity keeps the same arc but shortens
    /// its flight time, so larger values make all shots faster.
    /// </summary>
    public float m_BaseSpeedCoeff = 1; 
    /// <summary>
    /// Per-shot multipliers copied from the last hit's BallTimingData; they shape flights planned
    /// after that hit and reset to 1 on each serve and once a point is decided.
    /// </summary>
    float m_BallSpeedCoeff = 1; 
    float m_BallHeightCoeff = 1; 

    ParticleSystem m_BallParticleEffect;
    TrailRenderer m_BallTrailEffect;
    
    //Table
    public Transform m_TableVisuals;
    public Transform m_Table;
    /// <summary>
    /// Y of the table's top face.
    /// </summary>
    float m_TableHeight;
    Vector2 m_TableSize;
    /// <summary>
    /// Table center in the XZ plane; its y component holds world z.
    /// </summary>
    Vector2 m_TableCenter;
    public Transform m_Net;
    /// <summary>
    /// Full scaled height of the net collider; it also sets the minimum arc of every shot.
    /// </summary>
    float m_NetHeight;

	public float m_PlayersTableDistance;

    //Players
    float m_BallServeDelay = 2;
    float m_PointEndWait = 2;

    /// <summary>
    /// Standing points for the two players, pushed outward from the table by
    /// m_PlayersTableDistance.
    /// </summary>
    Vector3 m_AnchorPlayer1;
    Vector3 m_AnchorPlayer2;

	Character.E_Character m_CharacterPlayer1;
	GameObject m_Player1;
    Animator m_AnimatorPlayer1;

	Character.E_Character m_CharacterPlayer2;
	GameObject m_Player2;
    Animator m_AnimatorPlayer2;

    public Transform m_SpeechAnchorPlayer1;
    public Transform m_SpeechAnchorPlayer2;

    //Gameplay
    public Text m_TitleText;
	public Text[] m_ScoreTexts;
    public Text m_TimingTextPlayer1;
    public Text m_TimingTextPlayer2;

    /// <summary>
    /// Index (0 or 1) of the player serving the current point; it alternates after each point and
    /// after each set.
    /// </summary>
    int m_ServeTurn;
    /// <summary>
    /// Index of the player who must receive or hit next during a rally.
    /// </summary>
    int m_PlayTurn;
    
    /// <summary>
    /// Side used to pick the next hit position and the matching swing trigger; rerolled on every
    /// serve and every hit.
    /// </summary>
    E_BallSide m_BallSide = E_BallSide.Middle;
    /// <summary>
    /// Launch point, landing point, launch velocity and scaled gravity of the current flight, set
    /// by SetBallTarget; together they give the ball's position at any time since launch.
    /// </summary>
    Vector3 m_BallSource;
    Vector3 m_BallTarget;
    Vector3 m_BallVelocity;
    Vector3 m_BallGravity;

    /// <summary>
    /// Seconds spent on the current flight and its planned total; reaching the total lands the ball
    /// on m_BallTarget.
    /// </summary>
    float m_BallMoveTimer;
    float m_BallMoveDuration;

    /// <summary>
    /// Indexed in E_BallTiming order. The timing search takes the first entry whose window covers
    /// the offset, so narrower windows must come first for the better ratings to be reachable.
    /// </summary>
    public BallTimingData[] m_BallTimings;

    /// <summary>
    /// Rally score: player 1's hits add to it and player 2's hits subtract from it. Crossing
    /// m_PointGaugeWin or m_PointGaugeLose decides who will lose the point.
    /// </summary>
    float m_PointGauge;
    public float m_PointGaugeWin;
    public float m_PointGaugeLose;

    /// <summary>
    /// Rating registered for the current PlayHit, or -1 while none is chosen; SetBallState clears
    /// it on entering PlayHit.
    /// </summary>
    int m_HitBallTimingIndex = -1;

    [Serializable]
	public class BallTimingData
	{
		public float m_EarlyTimeMax;
		public float m_LateTimeMax;
        public float m_GaugeScore;

        public float m_BallSpeedCoeff = 1;
        public float m_BallHeightCoeff = 1;

        public Color m_TextColor = Color.green;
	}

    [Serializable]
    public class VolleyMultiplier
	{
		public int m_VolleyCount;
		public float m_Multiplier;
	}

    public VolleyMultiplier[] m_VolleyMultipliers;

    /// <summary>
    /// Counts in halves: each returned hit adds 0.5, so one full exchange adds 1.
    /// </summary>
    float m_VolleyCount;
    /// <summary>
    /// Highest multiplier reached this rally; it scales gauge changes and resets to 1 on serve.
    /// </summary>
    float m_GaugeMultiplier;
    
    int m_PlayerScore1;
    int m_PlayerScore2;
    int m_PlayerSets1;
    int m_PlayerSets2;

	[Serializable]
	public class MatchSettings
	{
		public int m_WinGameScore = 1;
		public int m_NumSets = 1;
	}

    public MatchSettings m_TrainingMatchSettings = new MatchSettings();
    public MatchSettings m_RegularMatchSettings = new MatchSettings();
    public MatchSettings m_FinalMatchSettings = new MatchSettings();

    MatchSettings m_MatchSettings;

    [Serializable]
    public class CharacterSettings
    {
        [Serializable]
        public class TimingChance
        {
            public float m_WeightRegular;
            public float m_WeightFinal;
        }

        public GameObject m_Prefab;
        /// <summary>
        /// One weight pair per rating, used to draw player 2's rating; entry i matches
        /// m_BallTimings[i].
        /// </summary>
        public TimingChance[] m_TimingChances;

        /// <summary>
        /// Sums of the weights, built in Awake by adding each entry.
        /// </summary>
        [HideInInspector]
        public float m_TotalWeightRegular;
        [HideInInspector]
        public float m_TotalWeightFinal;
    }

    public CharacterSettings[] m_CharacterSettings;
    CharacterSettings m_OpponentSettings;

    int m_SetIndex;
    TournamentManager.E_Match m_MatchType;

    /// <summary>
    /// Counts down the serve delay; the flight timer does not advance until it reaches zero.
    /// </summary>
    float m_BallWaitTimer;
    /// <summary>
    /// Delay after a point before OnRoundEnd runs.
    /// </summary>
    float m_PointEndWaitTimer;

    /// <summary>
    /// ServeBounce heads to the server's own half, PlayBounce to the receiver's half, PlayHit
    /// toward the receiver's hit point, PointEnd into the net.
    /// </summary>
    enum E_BallState
    {
        Idle,
        ServeBounce,
        PlayHit,
        PlayBounce,
        PointEnd
    }
    E_BallState m_BallState;

    /// <summary>
    /// Hit and serve positions of both players for one side, plus the animator trigger for swinging
    /// to it; m_PlayerServe1 belongs to player 1.
    /// </summary>
    class BallSideData
    {
        public Vector3 m_PlayerServe1;
        public Vector3 m_PlayerServe2;
        public string m_HitTriggerName;
    }
    BallSideData[] m_BallSideData;

    /// <summary>
    /// Index of the player forced to lose the point, or -1 while the gauge is undecided.
    /// </summary>
    int m_PointLostTurn = -1;

    enum E_BallSide
    {
        Left,
        Middle,
        Right
    }
	/// <summary>
	/// Order must match m_BallTimings and the character timing weights; _COUNT is the number of
	/// ratings.
	/// </summary>
	public enum E_BallTiming
	{  
        Excellent,
        Good,
        Poor,
        Missed,     
        _COUNT
    }

    /// <summary>
    /// Delay after the final set before OnMatchEnd runs.
    /// </summary>
    float m_EndWaitTimer;
    float m_EndWaitDuration = 1;

    public GameObject GetPlayer1() { return m_Player1; }
    public GameObject GetPlayer2() { return m_Player2; }

    void Awake()
    {
        ms_Instance = this;
        m_BallRigidBody = m_Ball.GetComponent<Rigidbody>();
        m_BallParticleEffect = m_Ball.GetComponentInChildren<ParticleSystem>();
        m_BallTrailEffect = m_Ball.GetComponentInChildren<TrailRenderer>();
        m_BallTrailEffect.enabled = false;

        // find radius
        SphereCollider sphereCollider = m_Ball.GetComponentInChildren<SphereCollider>();
        Transform ballTransform = sphereCollider.transform;
        // Scaled radius; for example, a collider radius of 0.5 on an object scaled 0.04 gives
        // 0.02.
        m_BallRadius = ballTransform.lossyScale.y * sphereCollider.radius;

        // find height
        BoxCollider boxCollider = m_Table.GetComponentInChildren<BoxCollider>();
        Transform tableTransform = boxCollider.transform;
        Vector3 tableExtents = Vector3.Scale(tableTransform.lossyScale, boxCollider.size);
        // Center height plus half the scaled height; this takes the collider's center to sit on
        // its transform.
        m_TableHeight = tableTransform.position.y + 0.5f * tableExtents.y;
        m_TableSize = new Vector2(tableExtents.x, tableExtents.z);
        m_TableCenter = new Vector2(tableTransform.position.x, tableTransform.position.z);

        BoxCollider netBoxCollider = m_Net.GetComponentInChildren<BoxCollider>();
        Transform netTransform = netBoxCollider.transform;
        Vector3 netExtents = Vector3.Scale(netTransform.lossyScale, netBoxCollider.size);
        m_NetHeight = netExtents.y;

        // anchors
        m_AnchorPlayer1 = m_TableVisuals.FindInHierarchy("p2-anchor").position;
		// Horizontal outward direction from the table, scaled to m_PlayersTableDistance; it is
		// reused below to push every serve and hit position of the same player back by the same
		// amount.
		Vector3 anchorDirection = m_AnchorPlayer1 - tableTransform.position;
		anchorDirection.y = 0;
		anchorDirection = anchorDirection.normalized * m_PlayersTableDistance;
        m_AnchorPlayer1 += anchorDirection;
        
        m_AnchorPlayer2 = m_TableVisuals.FindInHierarchy("p1-anchor").position;
		Vector3 anchorDirection2 = m_AnchorPlayer2 - tableTransform.position;	
		anchorDirection2.y = 0;
        anchorDirection2 = anchorDirection2.normalized * m_PlayersTableDistance;
        m_AnchorPlayer2 += anchorDirection2;

        // ball sides
        m_BallSideData = new BallSideData[3];

        BallSideData middleBallSide = new BallSideData();
        middleBallSide.m_PlayerServe1 = m_TableVisuals.FindInHierarchy("P2_M").position + anchorDirection;
        middleBallSide.m_PlayerServe2 = m_TableVisuals.FindInHierarchy("P1_M").position + anchorDirection2;
        middleBallSide.m_HitTriggerName = "hit";
        m_BallSideData[(int)E_BallSide.Middle] = middleBallSide;

        BallSideData leftBallSide = new BallSideData();
        leftBallSide.m_PlayerServe1 = m_TableVisuals.FindInHierarchy("P2_L").position + anchorDirection;
        leftBallSide.m_PlayerServe2 = m_TableVisuals.FindInHierarchy("P1_L").position + anchorDirection2;
        leftBallSide.m_HitTriggerName = "hit-left";
        m_BallSideData[(int)E_BallSide.Left] = leftBallSide;

        BallSideData rightBallSide = new BallSideData();
        rightBallSide.m_PlayerServe1 = m_TableVisuals.FindInHierarchy("P2_R").position + anchorDirection;
        rightBallSide.m_PlayerServe2 = m_TableVisuals.FindInHierarchy("P1_R").position + anchorDirection2;
        rightBallSide.m_HitTriggerName = "hit-right";
        m_BallSideData[(int)E_BallSide.Right] = rightBallSide;

		// Target equal to the current position keeps UpdateBallTarget from moving the ball before
		// the first serve.
		m_BallTarget = m_Ball.position;

		m_TimingTextPlayer1.gameObject.SetActive(false);
		m_TimingTextPlayer2.gameObject.SetActive(false);

        // precompute total weights
        foreach (CharacterSettings settings in m_CharacterSettings)
        {
            foreach (CharacterSettings.TimingChance timingChance in settings.m_TimingChances)
            {
                settings.m_TotalWeightRegular += timingChance.m_WeightRegular;
                settings.m_TotalWeightFinal += timingChance.m_WeightFinal;
            }
        }
    }

    void Update()
    {
        // Only one phase runs per frame: the post-point wait, else the post-match wait, else the
        // ball simulation.
        if (m_PointEndWaitTimer > 0)
        {
            m_PointEndWaitTimer -= Time.deltaTime;
            if (m_PointEndWaitTimer <= 0)
            {
                if (BarkManager.ms_Instance.AllBarksDone())
                    OnRoundEnd();
                else
                    m_PointEndWaitTimer = 0.0001f;
            }
        }
        else if (m_EndWaitTimer > 0)
        {
            m_EndWaitTimer -= Time.deltaTime;
            if (m_EndWaitTimer <= 0)
            {
                if (BarkManager.ms_Instance.AllBarksDone())
                {
                    // A tie would go to player 2, but OnSetEnd starts this wait only when sets
                    // differ.
                    int winner = m_PlayerSets1 > m_PlayerSets2 ? 0 : 1;
                    OnMatchEnd(winner);
                }
                else
                    m_EndWaitTimer = 0.0001f;
            }
        }
        else
        {
            UpdateBallTimer();
            UpdateBallTarget();
        }
    }

    public void OnMatchBegin(Character.E_Character player1, Character.E_Character player2)
    {
        m_MatchType = TournamentManager.ms_Instance.GetMatchType();
        if (m_MatchType == TournamentManager.E_Match.Finals)
        {
            m_MatchSettings = m_FinalMatchSettings;
        }
        else if(m_MatchType == TournamentManager.E_Match.Training)
        {
            m_MatchSettings = m_TrainingMatchSettings;
        }
        else
        {
            m_MatchSettings = m_RegularMatchSettings;
        }

        // Removes characters from any previous match so only one pair exists under this object.
        if (null != m_Player1)
        {
            Destroy(m_Player1);
            m_Player1 = null;
            m_AnimatorPlayer1 = null;
        }

        if (null != m_Player2)
        {
            Destroy(m_Player2);
            m_Player2 = null;
            m_AnimatorPlayer2 = null;
        }

        // Character settings are indexed by the character enum value.
        CharacterSettings settings = m_CharacterSettings[(int)player1];
        m_Player1 = Instantiate(settings.m_Prefab);
        m_Player1.transform.parent = transform;
        m_Player1.transform.position = m_AnchorPlayer1;
        // Each player faces the other's anchor.
        m_Player1.transform.forward = m_AnchorPlayer2 - m_AnchorPlayer1;
        m_AnimatorPlayer1 = m_Player1.GetComponentInChildren<Animator>();
        DialogAnchor dialogAnchorP1 = m_Player1.AddComponent<DialogAnchor>();
        dialogAnchorP1.m_Anchor = m_SpeechAnchorPlayer1;
        m_CharacterPlayer1 = player1;

        // Player 2's settings are kept for the weighted timing draws in UpdateBallTimer.
        m_OpponentSettings = m_CharacterSettings[(int)player2];
        m_Player2 = Instantiate(m_OpponentSettings.m_Prefab);
        m_Player2.transform.parent = transform;
        m_Player2.transform.position = m_AnchorPlayer2;
        m_Player2.transform.forward = m_AnchorPlayer1 - m_AnchorPlayer2;
        m_AnimatorPlayer2 = m_Player2.GetComponentInChildren<Animator>();
        DialogAnchor dialogAnchorP2 = m_Player2.AddComponent<DialogAnchor>();
        dialogAnchorP2.m_Anchor = m_SpeechAnchorPlayer2;
        m_CharacterPlayer2 = player2;
        
        m_SetIndex = 0;
        m_PlayerSets1 = 0;
        m_PlayerSets2 = 0;
 
        string matchTitle = "MATCH";
        switch (m_MatchType)
        {
            case TournamentManager.E_Match.Training:
                matchTitle = "TRAINING";
                break;

            case TournamentManager.E_Match.FirstRound:
                matchTitle = "FIRST ROUND";
                break;

            case TournamentManager.E_Match.SecondRound:
                matchTitle = "SECOND ROUND";
                break;

            case TournamentManager.E_Match.Finals:
                matchTitle = "FINAL";
                break;
        }

        string setTitle = m_MatchSettings.m_NumSets > 1 ? "SETS" : "SET";
        // For example, "FINAL IN 3 SETS".
        m_TitleText.text = string.Format("{0} IN {1} {2}", matchTitle, m_MatchSettings.m_NumSets, setTitle);

		// Hides every set's score line; UpdateScore then reveals only the current set's line.
		foreach(Text scoreText in m_ScoreTexts)
		{			
			scoreText.gameObject.SetActive(false);
		}
        
        m_PlayerScore1 = 0;
        m_PlayerScore2 = 0;
        UpdateScore();

        // The integer overload excludes the maximum, giving 0 or 1.
        m_ServeTurn = Random.Range(0, 2);

        OnServe();
    }

    void OnServe()
    {
        // Kinematic so the scripted flight owns the ball; OnScore hands the ball back to physics.
        m_BallRigidBody.isKinematic = true;

		m_TimingTextPlayer1.gameObject.SetActive(false);
		m_TimingTextPlayer2.gameObject.SetActive(false);

        m_VolleyCount = 0;
        m_GaugeMultiplier = 1;

        m_PointGauge = 0;
        UpdateGauge();
		
        m_BallSpeedCoeff = 1;
        m_BallHeightCoeff = 1;
        m_BallSide = (E_BallSide)Random.Range(0, 3);

        // The serve always starts from the middle position and first bounces on the server's own
        // half.
        m_Ball.position = GetPlayerServe(m_ServeTurn);
        SetBallTarget(GetPlayerBounce(m_ServeTurn, true));
        SetBallState(E_BallState.ServeBounce);
        // The flight is held for the serve delay, and a coroutine fires the serve animation after
        // the same delay, so the swing and the launch line up.
        m_BallWaitTimer = m_BallServeDelay;

        Animator serveAnimator = (m_ServeTurn == 0) ? m_AnimatorPlayer1 : m_AnimatorPlayer2;

        TriggerServePrepAnimation(serveAnimator);
        StartCoroutine(ServeBall(serveAnimator, m_BallServeDelay));
        
        m_PointLostTurn = -1;
        m_BallTrailEffect.enabled = true;
        m_BallTrailEffect.Clear();

		// Fades in the winning loop when player 1 leads on sets, or on points with sets level;
		// otherwise fades in the regular loop.
		if(m_PlayerSets1 > m_PlayerSets2 || (m_PlayerSets1 == m_PlayerSets2 && m_PlayerScore1 > m_PlayerScore2))
		{
            AudioManager.ms_Instance.SetVolumeFactor("BattleLoop", 0.0f, 0.5f);
            AudioManager.ms_Instance.SetVolumeFactor("BattleWinLoop", 1.0f, 0.5f);
		}
		else
		{
            AudioManager.ms_Instance.SetVolumeFactor("BattleLoop", 1.0f, 0.5f);
            AudioManager.ms_Instance.SetVolumeFactor("BattleWinLoop", 0.0f, 0.5f);
		}
    }

    void OnScore(int winner)
    {
        if (winner == 0)
            m_PlayerScore1++;
        else
            m_PlayerScore2++;

        UpdateScore();

        m_PointEndWaitTimer = m_PointEndWait;

        // Target equal to source stops UpdateBallTarget, and the rigidbody then falls under
        // physics, starting from the last flight's launch velocity.
        ResetBallTarget();
        m_BallRigidBody.isKinematic = false;
        m_BallRigidBody.velocity = m_BallVelocity;

        Character.E_Character winnerCharacter = winner == 0 ? m_CharacterPlayer1 : m_CharacterPlayer2;
        Character.E_Character loserCharacter = winner == 1 ? m_CharacterPlayer1 : m_CharacterPlayer2;

        BarkManager.ms_Instance.OnEndOfPoint(winnerCharacter, loserCharacter);
    }

    void OnRoundEnd()
    {
        // Exact equality ends the set at the first point reaching m_WinGameScore, with no winning
        // margin required.
        if (m_PlayerScore1 == m_MatchSettings.m_WinGameScore)
            OnSetEnd(0);
        else if (m_PlayerScore2 == m_MatchSettings.m_WinGameScore)
            OnSetEnd(1);
        else
        {
            m_ServeTurn = 1 - m_ServeTurn;
            OnServe();
        }
    }

    void OnSetEnd(int winner)
    {
        m_SetIndex++;

        if (winner == 0)
            m_PlayerSets1++;
        else
            m_PlayerSets2++;

        // The match ends only once at least m_NumSets sets are played and sets are not level. With
        // 2 sets at 1-1, a third set is played, so m_ScoreTexts needs an entry for that extra
        // index. With 3 sets at 2-0, the third set is still played.
        if (m_SetIndex >= m_MatchSettings.m_NumSets && m_PlayerSets1 != m_PlayerSets2)
        {
            // match end
            if (m_MatchType != TournamentManager.E_Match.Training)
            {
                int winnerIndex = m_PlayerSets1 > m_PlayerSets2 ? 0 : 1;
                Character.E_Character winnerCharacter = winnerIndex == 0 ? m_CharacterPlayer1 : m_CharacterPlayer2;
                Character.E_Character loserCharacter = winnerIndex == 1 ? m_CharacterPlayer1 : m_CharacterPlayer2;
                BarkManager.ms_Instance.OnEndOfMatch(winnerCharacter, loserCharacter);
            }

            m_EndWaitTimer = m_EndWaitDuration;
        }
        else
        {
            // new set
            Character.E_Character winnerCharacter = winner == 0 ? m_CharacterPlayer1 : m_CharacterPlayer2;
            Character.E_Character loserCharacter = winner == 1 ? m_CharacterPlayer1 : m_CharacterPlayer2;

            BarkManager.ms_Instance.OnEndOfSet(winnerCharacter, loserCharacter);

            m_PlayerScore1 = 0;
            m_PlayerScore2 = 0;
            UpdateScore();

            m_ServeTurn = 1 - m_ServeTurn;
            OnServe();
        }
    }

    void OnMatchEnd(int winner)
    {
        m_Player1.GetComponent<DialogAnchor>().m_Anchor = null;
        m_Player2.GetComponent<DialogAnchor>().m_Anchor = null;
        bool winnerIsPlayer1 = 0 == winner;
        // m_SetIndex is passed as the number of sets played.
        GameManager.ms_Instance.OnMatchFinished(winnerIsPlayer1, m_SetIndex);
    }
    
    /// <summary>
    /// Called when a flight lands on its target and directly from HitBall; the current state tells
    /// which leg just finished and picks the next one.
    /// </summary>
    void OnBallBounce()
    {
        if (m_BallState == E_BallState.ServeBounce)
        {
            // The serve has bounced on the server's half and now flies to the receiver's half.
            m_PlayTurn = 1 - m_ServeTurn;
            SetBallTarget(GetPlayerBounce(m_PlayTurn));
            SetBallState(E_BallState.PlayBounce);
            AudioManager.ms_Instance.PlaySound("BallBounce");
        }
        else if (m_BallState == E_BallState.PlayBounce)
        {
            // After the receiver-side bounce, the ball rises toward the receiver's hit point.
            SetBallTarget(GetPlayerHit(m_PlayTurn));
            SetBallState(E_BallState.PlayHit);

            // Extends the flight past the hit point by the Poor late window along the same arc.
            // The ideal hit moment then sits that window before landing, and late swings are still
            // possible. Skipped once the point is decided.
            if (m_PointLostTurn == -1)
            {
                m_BallMoveDuration += GetTimingMaxRange();
                m_BallTarget = GetTrajectoryPosition(m_BallMoveDuration);
            }

            AudioManager.ms_Instance.PlaySound("BallBounce");
        }
        else if (m_BallState == E_BallState.PlayHit)
        {
            m_BallSide = (E_BallSide)Random.Range(0, 3);
            
            // No hit was registered before the flight ended, so timing is judged once more at this
            // final moment; this can yield Missed.
            if (m_HitBallTimingIndex == -1)
                UpdateBallTimer();

            // Once the point is decided, the remaining shots fly at normal speed and height.
            if (m_PointLostTurn != -1)
            {
                m_BallSpeedCoeff = 1;
                m_BallHeightCoeff = 1;
            }

            if (m_HitBallTimingIndex == (int)E_BallTiming.Missed)
            {
                OnScore(1 - m_PointLostTurn);
                SetBallState(E_BallState.Idle);
            }
            else
            {
                // The player marked as losing hits the ball into the net on their own side instead
                // of returning it.
                if (m_PointLostTurn == m_PlayTurn)
                {
                    SetBallTarget(GetNetCenter(m_PointLostTurn));
                    SetBallState(E_BallState.PointEnd);

                    if (m_PlayTurn == 0)
                        TriggerHitBallAnimation(m_AnimatorPlayer1);
                    else
                        TriggerHitBallAnimation(m_AnimatorPlayer2);
                }
                else
                {
                    m_PlayTurn = 1 - m_PlayTurn;
                    SetBallTarget(GetPlayerBounce(m_PlayTurn));
                    SetBallState(E_BallState.PlayBounce);

                    m_VolleyCount += 0.5f;

                    // Keeps the largest multiplier whose threshold is met; for example, thresholds
                    // {2: 1.5, 4: 2} give 1.5 after the fourth hit (2 volleys).
                    foreach(VolleyMultiplier volleyMultiplier in m_VolleyMultipliers)
					{
						if(m_VolleyCount >= volleyMultiplier.m_VolleyCount)
						{
							m_GaugeMultiplier = Mathf.Max(m_GaugeMultiplier, volleyMultiplier.m_Multiplier);
						}
					}					
                }
            }

            // After a return, m_PlayTurn already points to the receiver, so this hides the
            // receiver's previous rating before their next swing.
            if (m_PlayTurn == 0)
				m_TimingTextPlayer1.gameObject.SetActive(false);
			else
                m_TimingTextPlayer2.gameObject.SetActive(false);
        }
        else if (m_BallState == E_BallState.PointEnd)
        {
            // The ball has reached the net.
            OnScore(1 - m_PointLostTurn);
            SetBallState(E_BallState.Idle);
        }
    }
    
    void ResetBallTarget()
    {
        m_BallSource = m_Ball.position;
        m_BallTarget = m_BallSource;
    }

    /// <summary>
    /// Plans a parabolic flight from the ball's current position to the target, then resets the
    /// flight timer.
    /// </summary>
    void SetBallTarget(Vector3 target)
    {
        m_BallSource = m_Ball.position;
        m_BallTarget = target;

        // For a fixed arc, flight time falls with the square root of gravity, so scaling gravity
        // speeds up the whole shot.
        m_BallGravity = m_BallSpeedCoeff * m_BaseSpeedCoeff * Physics.gravity;

        float gravity = m_BallGravity.magnitude;
        Vector3 targetPlane = new Vector3(m_BallTarget.x, 0, m_BallTarget.z);
        Vector3 sourcePlane = new Vector3(m_BallSource.x, 0, m_BallSource.z);
        float distance = Vector3.Distance(targetPlane, sourcePlane);

        float deltaHeight = m_BallTarget.y - m_BallSource.y;
        // Arc height above the higher end; a level shot with net height 0.15 and coefficient 1
        // peaks 0.15 above its ends.
        float height = Mathf.Max(0, deltaHeight) + m_NetHeight * m_BallHeightCoeff;
        // For a level shot, tan(angle) = 4h/d puts the apex h above the ends at mid-distance.
        float angle = Mathf.Atan((4 * height) / distance);

        // Speed comes from y = x·tanθ − g·x²/(2v²cos²θ), solved for v at x = d, y = deltaHeight.
        // For d = 2, deltaHeight = 0, h = 0.15 and g = 9.81, this gives tanθ = 0.3, θ ≈ 16.7° and
        // v ≈ 5.97. Source and target must differ horizontally, or the angle divides by zero.
        float velocity = (1.0f / Mathf.Cos(angle)) * Mathf.Sqrt((0.5f * gravity * distance * distance) / (distance * Mathf.Tan(angle) - deltaHeight));
        // Built along +Z, then rotated to face the target.
        Vector3 velocityVector = new Vector3(0, velocity * Mathf.Sin(angle), velocity * Mathf.Cos(angle));

        // Vector3.Angle is unsigned, so the sign of the x offset chooses the turn direction about
        // up.
        float headingAngle = Vector3.Angle(Vector3.forward, targetPlane - sourcePlane);
        headingAngle *= Mathf.Sign(m_BallTarget.x - m_BallSource.x);

        m_BallVelocity = Quaternion.AngleAxis(headingAngle, Vector3.up) * velocityVector;

        m_BallMoveDuration = GetTrajectoryTime(m_BallTarget);
        m_BallMoveTimer = 0;
    }

    /// <summary>
    /// Judges hit timing each frame. Once a rating is chosen, it applies the rating: shot
    /// coefficients, gauge, rating text and the swing.
    /// </summary>
    void UpdateBallTimer()
    {
        bool snapToMiddle = false;
        bool playHand = false;
        if (m_BallState == E_BallState.PlayHit)
        {
            playHand = true;
            // Player 1's turn is driven by input; player 2's turn is driven by weighted draws.
            snapToMiddle = m_PlayTurn == 0;
        }

        // The flight timer holds while the serve delay counts down.
        if (m_BallWaitTimer > 0)
            m_BallWaitTimer -= Time.deltaTime;
        else
            m_BallMoveTimer += Time.deltaTime;

        // Ideal hit moment: the extended flight end minus the window added in OnBallBounce.
        // timeDelta is negative when early and positive when late.
        float hitTime = m_BallMoveDuration - GetTimingMaxRange();
        float timeDelta = m_BallMoveTimer - hitTime;
        
        int timingIndex = -1;

        if (playHand)
        {
            if (timeDelta < 0)
            {
                // First entry whose early window covers the offset; early windows {0.05, 0.1, 0.2,
                // …} and an offset of -0.08 give Good (index 1). Before the widest window opens,
                // the index stays -1.
                for (int i = 0; i < m_BallTimings.Length; i++)
                {
                    BallTimingData ballTiming = m_BallTimings[i];
                    if (timeDelta > -ballTiming.m_EarlyTimeMax)
                    {
                        timingIndex = i;
                        break;
                    }
                }

                // Being early never rates as a miss; the loosest early window counts as Poor.
                if(timingIndex == (int)E_BallTiming.Missed)
                    timingIndex = (int)E_BallTiming.Poor;
            }
            else
            {
                // Late offsets beyond every late window leave the index at -1.
                for (int i = 0; i < m_BallTimings.Length; i++)
                {
                    BallTimingData ballTiming = m_BallTimings[i];
                    if (timeDelta < ballTiming.m_LateTimeMax)
                    {
                        timingIndex = i;
                        break;
                    }
                }
            }
        }

        // Only one rating per PlayHit, and none once the point is decided.
        if (m_HitBallTimingIndex == -1 && m_PointLostTurn == -1)
        {
            bool isExecutingAction = false;
            if (timingIndex > -1)
            {
                // A miss is applied without waiting for input.
                if (timingIndex == (int)E_BallTiming.Missed)
                {
                    isExecutingAction = true;
                }
                else if (snapToMiddle)
                {
                    // Player 1 swings only in a frame where GameManager reports the action as
                    // triggered.
                    isExecutingAction = GameManager.ms_Instance.IsPlayerActionTriggered();
                }
                else
                {
                    // Player 2 acts on the first frame inside any window; its rating is drawn from
                    // weights, not from the actual offset.
                    isExecutingAction = true;

                    bool isFinals = m_MatchType == TournamentManager.E_Match.Finals;

                    float totalChance = isFinals ? m_OpponentSettings.m_TotalWeightFinal : m_OpponentSettings.m_TotalWeightRegular;
                    float r = Random.Range(0, totalChance);

                    float w = 0;
                    int chanceIndex = 0;
                    // Cumulative weight search for the first index whose running total exceeds r;
                    // weights {5, 3, 2, 0} and r = 6.5 give totals 5, 8 and pick Good.
                    while (timingIndex < (int)E_BallTiming._COUNT)
                    {
                        CharacterSettings.TimingChance timingChance = m_OpponentSettings.m_TimingChances[chanceIndex];

                        timingIndex = chanceIndex;
                        w += isFinals ? timingChance.m_WeightFinal : timingChance.m_WeightRegular;

                        if (w > r)
                            break;
                       
                        ++chanceIndex;
                    }
                }
            }

            if(isExecutingAction)
            {
                m_HitBallTimingIndex = timingIndex;

                BallTimingData ballTiming = m_BallTimings[timingIndex];

                // Stored for the next flight, which SetBallTarget plans when the hit calls
                // OnBallBounce.
                m_BallHeightCoeff = ballTiming.m_BallHeightCoeff;
                m_BallSpeedCoeff = ballTiming.m_BallSpeedCoeff;

                if (snapToMiddle)
                    m_PointGauge += ballTiming.m_GaugeScore * m_GaugeMultiplier;
                else
                    m_PointGauge -= ballTiming.m_GaugeScore * m_GaugeMultiplier;

                // A gauge at or above the win mark makes player 2 (index 1) the loser; at or below
                // the lose mark, player 1 becomes the loser.
                if (m_PointGauge >= m_PointGaugeWin)
                    m_PointLostTurn = 1;
                else if (m_PointGauge <= m_PointGaugeLose)
                    m_PointLostTurn = 0;

                UpdateGauge();

                E_BallTiming actualTiming = (E_BallTiming)timingIndex;
                
                Text playTimingText = snapToMiddle ? m_TimingTextPlayer1 : m_TimingTextPlayer2;
                playTimingText.text = actualTiming.ToString();
                playTimingText.color = ballTiming.m_TextColor;
                playTimingText.gameObject.SetActive(true);

                if (m_HitBallTimingIndex != (int)E_BallTiming.Missed)
                {
                    // Excellent and Good get the particle burst.
                    bool particleEffect = m_HitBallTimingIndex < (int)E_BallTiming.Poor;

                    if (snapToMiddle)
                    {
                        HitBall(m_AnimatorPlayer1, particleEffect);
                    }
                    else
                    {
                        // Delays player 2's swing by the remaining early offset so it lands on the
                        // ideal hit moment; a late offset gives a negative delay, which swings at
                        // once.
                        StartCoroutine(HitBall(m_AnimatorPlayer2, particleEffect, -timeDelta));
                    }
                }
            }
        }
    }

    void UpdateBallTarget()
    {
        // Does nothing when the target equals the ball's position or the launch point, which is
        // how Awake and ResetBallTarget park the ball.
        if (m_BallTarget != m_Ball.position && m_BallTarget != m_BallSource)
        {  
            if (m_BallMoveTimer >= m_BallMoveDuration)
            {
                // Snaps exactly onto the target before handing over to the state machine.
                m_Ball.position = m_BallTarget;
                OnBallBounce();
            }
            else
            {
                m_Ball.position = GetTrajectoryPosition(m_BallMoveTimer);
            }
        } 
    }

    /// <summary>
    /// Constant-acceleration position: source + v·t + ½·g·t².
    /// </summary>
    Vector3 GetTrajectoryPosition(float time)
    {
        Vector3 v = m_BallVelocity * time + 0.5f * m_BallGravity * time * time;
        return m_BallSource + v;
    }

    /// <summary>
    /// Later root of v0·t − ½·g·t² = Δy with gravity pointing down, so the arrival is on the
    /// descending side. For v0 ≈ 1.72, g = 9.81 and Δy = 0, this gives t ≈ 0.35 s. A position above
    /// the apex makes the discriminant negative.
    /// </summary>
    float GetTrajectoryTime(Vector3 position)
    {
        float gravity = m_BallGravity.magnitude;
        Vector3 deltaPos = position - m_BallSource;

        float v0 = m_BallVelocity.y;
        float t0 = v0 / gravity;

        float discriminant = t0 * t0 - 2 * deltaPos.y / gravity;

        return t0 + Mathf.Sqrt(discriminant);
    }

    /// <summary>
    /// Serves always use the middle position, whatever m_BallSide holds.
    /// </summary>
    Vector3 GetPlayerServe(int playerIndex)
    {
        BallSideData ballMiddleData = m_BallSideData[(int)E_BallSide.Middle];
        return playerIndex == 0 ? ballMiddleData.m_PlayerServe1 : ballMiddleData.m_PlayerServe2;
    }
    
    /// <summary>
    /// Uses the side chosen at the last serve or hit.
    /// </summary>
    Vector3 GetPlayerHit(int playerIndex)
    {
        BallSideData ballSideData = m_BallSideData[(int)m_BallSide];
        return playerIndex == 0 ? ballSideData.m_PlayerServe1 : ballSideData.m_PlayerServe2;
    }

    /// <summary>
    /// Takes the quarter-table point on the player's half (player 0 toward −x) only for its
    /// distance from the ball. The returned point lies that far from the ball along the line toward
    /// the relevant hit position, raised to rest on the table top.
    /// </summary>
    Vector3 GetPlayerBounce(int playerIndex, bool isServeBounce = false)
    {
        Vector3 target = Vector3.zero;

        if (playerIndex == 0)
            target.x = m_TableCenter.x - 0.25f * m_TableSize.x;
        else
            target.x = m_TableCenter.x + 0.25f * m_TableSize.x;

        target.z = m_TableCenter.y;

        Vector3 source = m_Ball.position;
        source.y = 0;
        float distance = Vector3.Distance(source, target);

        // A serve bounces on the server's half on its way to the receiver, so it aims at the other
        // player's hit position.
        Vector3 otherPlayerHitPos = GetPlayerHit(isServeBounce ? 1 - playerIndex : playerIndex);
        otherPlayerHitPos.y = 0;

        Vector3 direction = otherPlayerHitPos - source;
        direction.Normalize();

        target = source + direction * distance;
        target.y = m_TableHeight + m_BallRadius;

        return target;
    }

    /// <summary>
    /// Aims at the net's mid-height, one ball radius short of center on the losing player's side.
    /// </summary>
    Vector3 GetNetCenter(int playerIndex)
    {
        Vector3 target = Vector3.zero;

        if (playerIndex == 0)
            target.x = m_TableCenter.x - m_BallRadius;
        else
            target.x = m_TableCenter.x + m_BallRadius;

        target.y = m_TableHeight + 0.5f * m_NetHeight;
        target.z = m_TableCenter.y;

        return target;
    }

    /// <summary>
    /// Poor's late window; m_BallTimings must hold at least three entries.
    /// </summary>
    float GetTimingMaxRange()
    {
        BallTimingData timingData = m_BallTimings[(int)E_BallTiming.Poor];
        return timingData.m_LateTimeMax;
    }

    /// <summary>
    /// Writes the running score into the current set's text and reveals it; m_SetIndex must be
    /// within m_ScoreTexts.
    /// </summary>
    void UpdateScore()
    {
		Text scoreText = m_ScoreTexts[m_SetIndex];
		scoreText.gameObject.SetActive(true);

        if(m_MatchSettings.m_NumSets < 2)
        {
		    scoreText.text = string.Format("SCORE: {0} - {1}", m_PlayerScore1, m_PlayerScore2);
        }
        else
        {
            scoreText.text = string.Format("SET {2}: {0} - {1}", m_PlayerScore1, m_PlayerScore2, m_SetIndex + 1);
        }
    }

    void UpdateGauge()
    {
    }

    /// <summary>
    /// Entering PlayHit clears the recorded rating so a fresh swing can be judged.
    /// </summary>
    void SetBallState(E_BallState state)
    {
        m_BallState = state;
        if (m_BallState == E_BallState.PlayHit)
            m_HitBallTimingIndex = -1;
    }

    /// <summary>
    /// Lets player 2's swing wait until the ideal hit moment.
    /// </summary>
    IEnumerator HitBall(Animator animator, bool particleEffect, float delay)
    {
        if (delay > 0)
            yield return new WaitForSeconds(delay);

        HitBall(animator, particleEffect);
    }

    /// <summary>
    /// Triggers the swing and launches the next leg at once through OnBallBounce while still in
    /// PlayHit, then reports the rating for barks.
    /// </summary>
    void HitBall(Animator animator, bool particleEffect)
    {
        if (particleEffect)
            m_BallParticleEffect.Play();

        TriggerHitBallAnimation(animator);
        OnBallBounce();
        
        Character.E_Character character = (animator == m_AnimatorPlayer1) ? m_CharacterPlayer1 : m_CharacterPlayer2;
        BarkManager.ms_Instance.OnBallHit(character, (E_BallTiming)m_HitBallTimingIndex);
    }

    void TriggerHitBallAnimation(Animator animator)
    {
        BallSideData ballSideData = m_BallSideData[(int)m_BallSide];
        animator.SetTrigger(ballSideData.m_HitTriggerName);

        AudioManager.ms_Instance.PlaySound("BallHit");
    }

    /// <summary>
    /// Fires the serve swing once the serve delay has passed.
    /// </summary>
    IEnumerator ServeBall(Animator animator, float delay)
    {
        if (delay > 0)
            yield return new WaitForSeconds(delay);

        TriggerServeBallAnimation(animator);
    }

    void TriggerServeBallAnimation(Animator animator)
    {
        animator.SetTrigger("serve");

        AudioManager.ms_Instance.PlaySound("BallHit");
    }

    void TriggerServePrepAnimation(Animator animator)
    {
        animator.SetTrigger("serve-prep");
    }
}
