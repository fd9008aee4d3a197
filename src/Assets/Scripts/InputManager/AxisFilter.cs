/// <summary>
/// Base for a two-axis input source: it stores the axis names, and subclasses fill m_Input in
/// Update for GetInput to return.
/// </summary>
public class AxisFilter
{
    protected string m_AxisX;
    protected string m_AxisY;
    protected UnityEngine.Vector2 m_Input;

    protected AxisFilter(string axisX, string axisY)
    {
        m_AxisX = axisX;
        m_AxisY = axisY;
    }

    public UnityEngine.Vector2 GetInput()
    {
        return m_Input;
    }

    public virtual void Update(float deltaTime)
    {

    }
}
