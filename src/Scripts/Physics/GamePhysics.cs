/*
 * Scales global gravity against the value captured in Awake, so repeated calls replace the scale
 * rather than compounding it.
 */
using UnityEngine;

public class GamePhysics : MonoBehaviour
{
    public static GamePhysics ms_Instance = null;

    private Vector3 m_DefaultGravity;

    private void Awake()
    {
        ms_Instance = this;

        m_DefaultGravity = Physics.gravity;
    }

    public void SetGravityCoeff( float gravityCoeff )
    {
        Physics.gravity = m_DefaultGravity * gravityCoeff;
    }
}
