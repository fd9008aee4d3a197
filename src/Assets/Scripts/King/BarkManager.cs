/*
 * Plays short random dialog lines for characters when a ball is hit and when a point, set or match
 * ends. Each trigger looks under a configured Transform for a child named after the character,
 * picks one DialogLine below it at random and starts it in a free speech bubble slot. Each
 * SpeechData slot runs at most one DialogLine at a time. Update ticks every running line each
 * frame and frees its slot once the line reports it has finished. Callers can poll AllBarksDone to
 * wait until no slot is busy.
 */
using UnityEngine;
using Action;

public class BarkManager : MonoBehaviour
{
    /// <summary>
    /// Assigned in Awake, so other scripts can reach this component without a reference of their
    /// own.
    /// </summary>
    public static BarkManager ms_Instance;

    [System.Serializable]
    public class BallTimingBarksData
    {
        public PingPongMatch.E_BallTiming m_BallTiming;
        public Transform m_Barks;
        /// <summary>
        /// Chance of saying nothing for this timing; for example 0.25 skips about one call in four.
        /// </summary>
        public float m_SkipBarksChance = 0.0f;
    }
    public BallTimingBarksData[] m_BallTimingBarks;

    [System.Serializable]
    public class ResultBarksData
    {
        public Transform m_BarksWon;
        public Transform m_BarksLost;
        public float m_SkipBarksChance = 0.0f;
    }
    public ResultBarksData m_EndOfPointBarks;
    public ResultBarksData m_EndOfSetBarks;
    public ResultBarksData m_EndOfMatchBarks;

    [System.Serializable]
    public class SpeechData
    {
        public GameObject m_SpeechBubble;

        [System.NonSerialized]
        public Character.E_Character m_Character;
        [System.NonSerialized]
        public DialogLine m_DialogAction = null;
    }
    public SpeechData[] m_SpeechData;
    /// <summary>
    /// Copied into the m_DialogDelay of every bark this component starts.
    /// </summary>
    public float m_SpeechDuration = 1.0f;

    private void Awake()
    {
        ms_Instance = this;
    }

    /// <summary>
    /// Ticks each running bark; a true return from UpdateAction is treated as finished and frees
    /// the slot.
    /// </summary>
    void Update()
    {
        foreach (SpeechData speech in m_SpeechData)
        {
            if (null != speech.m_DialogAction)
            {
                if (speech.m_DialogAction.UpdateAction())
                {
                    // Done: reset
                    speech.m_DialogAction = null;
                }
            }
        }
    }

    /// <summary>
    /// Only the first entry whose timing matches is used, and the skip roll happens before any bark
    /// lookup.
    /// </summary>
    public void OnBallHit(Character.E_Character character, PingPongMatch.E_BallTiming timing)
    {
        foreach (BallTimingBarksData timingBarks in m_BallTimingBarks)
        {
            if (timingBarks.m_BallTiming == timing)
            {
                if (timingBarks.m_SkipBarksChance < 1.0f && Random.Range(0.0f, 1.0f) <= timingBarks.m_SkipBarksChance)
                {
                    break; // Skip
                }
                PlayRandomBark(character, timingBarks.m_Barks);
                break;
            }
        }
    }

    /// <summary>
    /// True when no slot holds a running action, which includes an empty m_SpeechData array.
    /// </summary>
    public bool AllBarksDone()
    {
        bool done = true;
        foreach (SpeechData speech in m_SpeechData)
        {
            if (null != speech.m_DialogAction)
            {
                done = false; // Try again soon
                break;
            }
        }

        return done;
    }

    public void OnEndOfPoint(Character.E_Character winner, Character.E_Character loser)
    {
        PlayResultBarks(m_EndOfPointBarks, winner, loser);
    }

    public void OnEndOfSet(Character.E_Character winner, Character.E_Character loser)
    {
        PlayResultBarks(m_EndOfSetBarks, winner, loser);
    }

    public void OnEndOfMatch(Character.E_Character winner, Character.E_Character loser)
    {
        PlayResultBarks(m_EndOfMatchBarks, winner, loser);
    }

    /// <summary>
    /// The winner's and the loser's lines are rolled separately, so with a chance of 0.5 both, one
    /// or neither may speak.
    /// </summary>
    private void PlayResultBarks(ResultBarksData resultBarks, Character.E_Character winner, Character.E_Character loser)
    {
        if (resultBarks.m_SkipBarksChance >= 1.0f || Random.Range(0.0f, 1.0f) > resultBarks.m_SkipBarksChance)
        {
            PlayRandomBark(winner, resultBarks.m_BarksWon);
        }

        if (resultBarks.m_SkipBarksChance >= 1.0f || Random.Range(0.0f, 1.0f) > resultBarks.m_SkipBarksChance)
        {
            PlayRandomBark(loser, resultBarks.m_BarksLost);
        }
    }

    /// <summary>
    /// Only the first child whose name equals the enum's ToString counts; if there is no such
    /// child, or the child has no DialogLine below it, nothing plays.
    /// </summary>
    private void PlayRandomBark(Character.E_Character character, Transform barksData)
    {
        // Check char
        string charString = character.ToString();
        foreach (Transform child in barksData)
        {
            if (child.name == charString)
            {
                DialogLine[] barks = child.GetComponentsInChildren<DialogLine>();
                if (null != barks && barks.Length > 0)
                {
                    // Search a free slot for this character
                    SpeechData freeSpeechData = null;
                    // The first slot already tied to this character decides: if it is busy the
                    // bark is dropped, so one character never runs two lines at once; if no slot
                    // is tied, the last free slot found is used.
                    foreach (SpeechData speech in m_SpeechData)
                    {
                        if (speech.m_Character == character)
                        {
                            if (null == speech.m_DialogAction)
                            {
                                freeSpeechData = speech;
                            }
                            else
                            {
                                freeSpeechData = null;
                            }
                            break;
                        }
                        else if (null == speech.m_DialogAction)
                        {
                            freeSpeechData = speech;
                        }
                    }

                    if (null != freeSpeechData)
                    {
                        // Found a bark and a free speech bubble
                        int barkIndex = Random.Range(0, barks.Length);
                        DialogLine barkAction = barks[barkIndex];
                        barkAction.m_DialogDelay = m_SpeechDuration;
                        barkAction.m_SpeechBubble = freeSpeechData.m_SpeechBubble;

                        // Apply character
                        E_ActorTemplate template = ActorManager.ms_Instance.GetActorTemplate(character);
                        barkAction.m_Actor = ActorManager.ms_Instance.GetActor(template);
                        barkAction.m_ActorTemplate = E_ActorTemplate.Custom;

                        // Start
                        barkAction.StartAction();
                        barkAction.m_ValidateIcon = null;

                        // Store to update
                        freeSpeechData.m_DialogAction = barkAction;
                        freeSpeechData.m_Character = character;
                    }
                }
                break;
            }
        }
    }
}
