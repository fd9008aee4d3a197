/// <summary>
/// Declares the action buttons, a gamepad stick filter with a radial dead zone, and the bundle of
/// button names and axis filters that InputManager hands to each player.
/// </summary>
public enum E_Button
{
    A,
    B,
    X,
    Y,
    LB,
    RB,
	_Count,
}

public class GamePadAxisFilter : AxisFilter
{
    private const float m_DeadZone = 0.5f;
    private const float m_SnapZone = 0.0f;
    private const float m_MinValue = 0.0f;

    public GamePadAxisFilter(string axisX, string axisY) : base(axisX, axisY)
    {
    }

    public override void Update(float deltaTime)
    {
        m_Input = UnityEngine.Vector2.zero;

        if (null != m_AxisX)
        {
            m_Input.x = UnityEngine.Input.GetAxis(m_AxisX);
        }
        if (null != m_AxisY)
        {
            m_Input.y = UnityEngine.Input.GetAxis(m_AxisY);
        }

        m_Input = FilterAxisInput(m_Input);
    }
    
    private UnityEngine.Vector2 FilterAxisInput(UnityEngine.Vector2 stickInput)
    {
        UnityEngine.Vector2 adjustedInput = stickInput;

        if (UnityEngine.Mathf.Abs(adjustedInput.x) < m_SnapZone)
        {
            adjustedInput.x = 0f;
        }
        if (UnityEngine.Mathf.Abs(adjustedInput.y) < m_SnapZone)
        {
            adjustedInput.y = 0f;
        }

        float magnitude = adjustedInput.magnitude;
        float magnitudeClamped01 = UnityEngine.Mathf.Clamp01(magnitude);
        if (magnitudeClamped01 == 0f || magnitudeClamped01 < m_DeadZone)
        {
            return UnityEngine.Vector2.zero;
        }

        // Rescales the clamped magnitude so that the edge of the dead zone maps to 0 and full tilt
        // maps to 1, while the direction stays the same. With the 0.5 dead zone, a magnitude of
        // 0.75 becomes 0.5.
        UnityEngine.Vector2 finalInput = adjustedInput / magnitude * UnityEngine.Mathf.Max(m_MinValue, (magnitudeClamped01 - m_DeadZone) / (1.0f - m_DeadZone));

        return finalInput;
    }
}

public class ControllerInfo
{
    /// <summary>
    /// Key or button names for UnityEngine.Input, indexed by (int)E_Button. A null entry means the
    /// button has no mapping.
    /// </summary>
    public string[] m_ActionButtons = new string[(int)E_Button._Count];
    public AxisFilter m_LeftAxis;
    public AxisFilter m_RightAxis;
    public bool m_IsGamePad;
}
