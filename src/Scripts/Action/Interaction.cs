/*
 * Tracks whether the player is inside this object's trigger and whether its optional condition
 * holds, and reports the object to InteractionManager as active or inactive to match. The manager
 * picks which active interaction to show through SetInteractable and calls OnPlayerActivate on it.
 * That call freezes the player and starts the action, Update then advances it each frame, and the
 * player is unfrozen when UpdateAction returns true. Leaving the trigger or disabling the
 * component cancels a running action and also unfreezes the player.
 */
using UnityEngine;

/// <summary>
/// The trigger callbacks below only fire if a Collider is present.
/// </summary>
[RequireComponent(typeof(Collider))]
public class Interaction : MonoBehaviour
{
    public GameObject m_Icon;
    public Condition.Condition m_Condition;
    public Action.Action m_Action;

    private bool m_IsConditionValid;
    private bool m_IsCloseEnough;
    private bool m_IsActionInProgress;
    private bool m_IsActive;    // in the list of valid interactions
    private bool m_IsInteractable; // displayed to user as selectable

    public void SetInteractable( bool interactable )
    {
        m_IsInteractable = interactable;
    }

    void Awake()
    {
        // The icon stays hidden until the manager marks this interaction interactable.
        m_Icon.SetActive(false);
    }

    void Start()
    {
        // With no condition, the flag stays true, because Update only evaluates a condition that
        // is set.
        if (null == m_Condition)
            m_IsConditionValid = true;
    }

	void OnTriggerEnter(Collider other)
    {
        if (other.tag == "Player")
        {
            m_IsCloseEnough = true;
        }
    }

    void OnTriggerExit(Collider other)
    {
        if (other.tag == "Player")
        { 
            m_IsCloseEnough = false;

            // Cancelling here means the player is not left frozen after walking away mid-action.
            if (m_IsActionInProgress)
            {
                m_IsActionInProgress = false;
                m_Action.CancelAction();

                GameManager.ms_Instance.UnfreezePlayer();
            }
        }
    }

    void OnDisable()
    {
        m_IsCloseEnough = false;
        // Removing itself from the manager's list stops a disabled object from being selected.
        if (m_IsActive)
        {
            m_IsActive = false;
            InteractionManager.ms_Instance.OnInteractionInactive(this);
        }
        if (m_IsInteractable)
        {
            m_IsInteractable = false;
            m_Icon.SetActive(false);
        }
        if (m_IsActionInProgress)
        {
            m_IsActionInProgress = false;
            m_Action.CancelAction();

            GameManager.ms_Instance.UnfreezePlayer();
        }
    }

    public void OnPlayerActivate()
    {
        // Repeat activations are ignored while an action runs, and a missing action does nothing.
        if( ! m_IsActionInProgress && (null != m_Action) )
        {
            GameManager.ms_Instance.FreezePlayer();
            
            m_IsActionInProgress = true;
            m_Action.StartAction();
        }
    }

    void Update()
    {
        if (m_IsActionInProgress)
        {
            if (m_Action.UpdateAction())
            {
                m_IsActionInProgress = false;

                GameManager.ms_Instance.UnfreezePlayer();
            }
        }

        // The condition is not re-evaluated while an action runs, so validity keeps its last value
        // until the action ends.
        if (!m_IsActionInProgress && null != m_Condition)
        {
            m_IsConditionValid = m_Condition.Evaluate();
        }

        // A running action makes this inactive, so the manager stops offering it until the action
        // finishes.
        if (m_IsConditionValid && m_IsCloseEnough && (!m_IsActionInProgress))
        {
            if (!m_IsActive)
            {
                m_IsActive = true;
                InteractionManager.ms_Instance.OnInteractionActive(this);
            }
        }
        else
        {
            if (m_IsActive)
            {
                m_IsActive = false;
                // Clearing this lets the icon check below hide the icon this frame.
                m_IsInteractable = false;
                InteractionManager.ms_Instance.OnInteractionInactive(this);
            }
        }

        // Display icon if relevant
        if (m_IsInteractable != m_Icon.activeSelf)
        {
            m_Icon.SetActive(m_IsInteractable);
        }
    }
}
