/*
 * Drives a character's Animator and the facing of its visuals from its SimpleController once per
 * LateUpdate. The controller speed, scaled by its max speed, feeds a damped "speed" parameter and
 * picks between walk and idle triggers. The m_Visuals child turns toward the root's yaw at a speed
 * that grows with the gap, and a damped "tilt" parameter follows the turn. Running in LateUpdate
 * means it reads values after every Update of the frame.
 */
using UnityEngine;

public class CharacterAnimation : MonoBehaviour
{
    private Animator m_CharacterAnimator;

    private SimpleController m_SimpleController;

    /// <summary>
    /// Child whose yaw chases the root transform's yaw instead of copying it.
    /// </summary>
    public Transform m_Visuals;

    private const float m_ForwardDampTime = 0.2f;
    private const float m_TiltDampTimeUp = 0.05f;
    private const float m_TiltDampTimeDown = 0.2f;
    private const float m_TiltRange = 1.0f;
    private const float m_TiltAngleFactor = 0.2f;
    private const float m_MinRotSpeed = 400.0f;
    private const float m_MaxRotSpeed = 800.0f;
    private const float m_MinOrbitRotSpeed = 600.0f;
    private const float m_MaxOrbitRotSpeed = 1200.0f;

    public enum E_Action
    {
        Default,
        Idle,
        Walk
    }
    /// <summary>
    /// UpdateAction swaps the animator triggers whenever these two differ.
    /// </summary>
    private E_Action m_DesiredAction = E_Action.Default;
    private E_Action m_CurrentAction = E_Action.Default;

    [System.NonSerialized]
    public bool m_DisableAnimation = false;

    private float m_IdleTimer = 0.0f;
    /// <summary>
    /// Seconds at zero speed before a walking character switches back to idle.
    /// </summary>
    private float m_IdleDelay = 1.0f;

    [System.NonSerialized]
    public float m_ForceSpeed = -1.0f;

    void Start()
    {
        m_CharacterAnimator = GetComponentInChildren<Animator>();
        m_SimpleController = GetComponent<SimpleController>();

        // Snaps the visuals to the root's yaw so the first frame does not turn.
        SetAngleInternal(GetTargetAngle());
    }

    private void LateUpdate()
    {
        UpdateWalk();
        UpdateRotation();
        UpdateAction();
    }

    private void UpdateWalk()
    {
        float currentSpeed = (m_ForceSpeed >= 0.0f) ? m_ForceSpeed : m_SimpleController.GetCurrentSpeed();

        // For example, a current speed of 3 with a max of 6 gives 0.5.
        float speed = currentSpeed / m_SimpleController.GetMaxSpeed();

        m_CharacterAnimator.SetFloat("speed", speed, m_ForwardDampTime, Time.deltaTime);

        if (currentSpeed > 0.0f)
        {
            // The timer is re-armed only while walk is not yet current, so the idle delay starts
            // when the character stops.
            if (m_CurrentAction != E_Action.Walk)
            {
                m_DesiredAction = E_Action.Walk;
                m_IdleTimer = m_IdleDelay;
            }
        }
        else
        {
            if (m_IdleTimer > 0.0f)
            {
                m_IdleTimer -= Time.deltaTime;
            }
            else
            {
                // Only a walking character falls back to idle; Default is left as it is.
                if (m_CurrentAction == E_Action.Walk)
                {
                    m_DesiredAction = E_Action.Idle;
                }
            }
        }
    }

    private void UpdateRotation()
    {
        float targetAngle = GetTargetAngle();
        float currentAngle = GetAngleInternal();

        float deltaAngle = MathHelpers.NormalizeAngle180(targetAngle - currentAngle);

        float deltaAngleAbs = Mathf.Abs(deltaAngle);
        if (deltaAngleAbs > 0.1f)
        {
            // Rotation
            float rotSpeed = Mathf.Max(m_MinRotSpeed, m_MaxRotSpeed * deltaAngleAbs / 180.0f);
            float newAngle = Mathf.MoveTowardsAngle(currentAngle, targetAngle, rotSpeed * Time.deltaTime);
            SetAngleInternal(newAngle);

            // Tilt
            float tilt = Mathf.Clamp(m_TiltAngleFactor * deltaAngle, -m_TiltRange, m_TiltRange);
            float tiltDamp = m_TiltDampTimeUp; 
            m_CharacterAnimator.SetFloat("tilt", tilt, tiltDamp, Time.deltaTime);
        }
        else
        {
            // Tilt restoration
            m_CharacterAnimator.SetFloat("tilt", 0.0f, m_ForwardDampTime, Time.deltaTime);
        }
    }

    private float GetTargetAngle()
    {
        return transform.localEulerAngles.y;
    }

    private float GetAngleInternal()
    {
        return m_Visuals.localEulerAngles.y;
    }

    private void SetAngleInternal(float angle)
    {
        Vector3 euler = m_Visuals.localEulerAngles;
        euler.y = angle;
        m_Visuals.localEulerAngles = euler;
    }

    public void StartAction(E_Action action)
    {
        m_DesiredAction = action;
    }

    /// <summary>
    /// Public, and also called each LateUpdate; if m_DisableAnimation is set, the change stays
    /// pending until it is cleared.
    /// </summary>
    public void UpdateAction()
    {
        // Change in desired action
        if (m_DesiredAction != m_CurrentAction)
        {
            if (m_DisableAnimation)
                return;
            // Resetting the old trigger stops it firing later if the Animator has not consumed it
            // yet.
            SetAnimationTrigger(m_CurrentAction, false);

            m_CurrentAction = m_DesiredAction;

            SetAnimationTrigger(m_CurrentAction, true);
        }
    }

    private string GetActionTriggerName(E_Action action)
    {
        switch(action)
        {
            case E_Action.Idle: return "idle";
            case E_Action.Walk: return "walk";
        }
        // Default has no trigger; the empty name makes SetAnimationTrigger do nothing.
        return string.Empty;
    }

    private void SetAnimationTrigger(E_Action action, bool on)
    {
        string triggerName = GetActionTriggerName(action);

        if (triggerName.Length > 0)
        {
            if (on)
                m_CharacterAnimator.SetTrigger(triggerName);
            else
                m_CharacterAnimator.ResetTrigger(triggerName);
        }
    }
}
