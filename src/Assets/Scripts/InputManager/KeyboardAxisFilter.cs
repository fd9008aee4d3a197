/*
 * Turns keyboard axes into stick-like input, passing each axis value straight through unless
 * m_DoubleTapToRun is set. In that mode each axis is handled the same way on its own. A press
 * gives half strength. A second press in the same direction within m_RepeatMaxTime of the release
 * gives full strength. After a release the output is held for that window before dropping to zero.
 */
using UnityEngine;

public class KeyboardAxisFilter : AxisFilter
{
    /// <summary>
    /// Seconds after a release during which a same-direction press counts as a double tap; when the
    /// window ends, the held output is cleared.
    /// </summary>
    private const float m_RepeatMaxTime = 0.1f;

    private UnityEngine.Vector2 m_LastInput = UnityEngine.Vector2.zero;
    private UnityEngine.Vector2 m_RepeatDir = UnityEngine.Vector2.zero;
    private UnityEngine.Vector2 m_RepeatTimer = UnityEngine.Vector2.zero;

    private bool m_DoubleTapToRun;

    public KeyboardAxisFilter(string axisX, string axisY) : base(axisX, axisY)
    {
    }

    public override void Update(float deltaTime)
    {
        if (null != m_AxisX)
        {
            // Counts down the release window and clears the output left from the last press when
            // the window runs out. This happens before the axis is read, so a new press in the
            // same frame still sets the output afterwards.
            if (m_RepeatTimer.x > 0f)
            {
                m_RepeatTimer.x -= deltaTime;
                if (m_RepeatTimer.x <= 0f)
                {
                    m_Input.x = 0f;
                }
            }

            float newInput = UnityEngine.Input.GetAxis(m_AxisX);

            if (m_DoubleTapToRun)
            {
                if (UnityEngine.Mathf.Abs(newInput) > 0f)
                {
                    float sign = UnityEngine.Mathf.Sign(newInput);
                    if (m_LastInput.x == 0f)
                    {
                        // Example: tap right, release, then press right again within 0.1 s. The
                        // timer is still positive and m_RepeatDir.x is 1, so the output is 1.
                        // Pressing after the window, or in the other direction, gives 0.5.
                        if (m_RepeatTimer.x > 0f && m_RepeatDir.x == sign)
                        {
                            m_Input.x = 1f * sign;
                        }
                        else
                        {
                            m_Input.x = 0.5f * sign;
                        }
                    }
                    else
                    {
                        if (UnityEngine.Mathf.Sign(m_LastInput.x) != sign)
                        {
                            // Reversing without a release flips the sign but keeps the current
                            // strength, so a run stays a run.
                            m_Input.x = UnityEngine.Mathf.Abs(m_Input.x) * sign;
                        }
                    }

                    m_RepeatTimer.x = 0f;
                }
                else
                {
                    if (UnityEngine.Mathf.Abs(m_LastInput.x) > 0f)
                    {
                        // The first frame at zero after a press starts the window and records the
                        // released direction.
                        m_RepeatTimer.x = m_RepeatMaxTime;
                        m_RepeatDir.x = UnityEngine.Mathf.Sign(m_LastInput.x);
                    }
                }

                m_LastInput.x = newInput;
            }
            else
            {
                m_Input.x = newInput;
            }
        }

        // Same steps as the X axis, using the Y components.
        if (null != m_AxisY)
        {
            if (m_RepeatTimer.y > 0f)
            {
                m_RepeatTimer.y -= deltaTime;
                if (m_RepeatTimer.y <= 0f)
                {
                    m_Input.y = 0f;
                }
            }

            float newInput = UnityEngine.Input.GetAxis(m_AxisY);

            if (m_DoubleTapToRun)
            {
                if (UnityEngine.Mathf.Abs(newInput) > 0f)
                {
                    float sign = UnityEngine.Mathf.Sign(newInput);
                    if (m_LastInput.y == 0f)
                    {
                        if (m_RepeatTimer.y > 0f && m_RepeatDir.y == sign)
                        {
                            m_Input.y = 1f * sign;
                        }
                        else
                        {
                            m_Input.y = 0.5f * sign;
                        }
                    }
                    else
                    {
                        if (UnityEngine.Mathf.Sign(m_LastInput.y) != sign)
                        {
                            m_Input.y = UnityEngine.Mathf.Abs(m_Input.y) * sign;
                        }
                    }

                    m_RepeatTimer.y = 0f;
                }
                else
                {
                    if (UnityEngine.Mathf.Abs(m_LastInput.y) > 0f)
                    {
                        m_RepeatTimer.y = m_RepeatMaxTime;
                        m_RepeatDir.y = UnityEngine.Mathf.Sign(m_LastInput.y);
                    }
                }

                m_LastInput.y = newInput;
            }
            else
            {
                m_Input.y = newInput;
            }
        }
    }

}
