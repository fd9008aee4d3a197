/*
 * Moves a Rigidbody character along the ground from the left stick of its assigned controllers,
 * relative to the camera, and moves the camera with it. Update reads the input and button presses,
 * then turns the character toward m_TargetDir. FixedUpdate runs the ground check, sets the
 * velocity and snaps to the ground, in that order. LateUpdate places the camera. In waypoint mode
 * the physics steps are skipped, and only the horizontal input and the speed coefficient are kept,
 * for the getters to read.
 */
using UnityEngine;

[RequireComponent(typeof(Rigidbody))]
[RequireComponent(typeof(CapsuleCollider))]
public class SimpleController : MonoBehaviour
{
    [Tooltip("Walk speed in units / second")]
    public float m_MotionSpeed = 5.0f;
	[Tooltip("Speed limit in units / second")]
	public float m_MaxSpeed = 5.0f;

    public float m_AccelerationTime = 0.0f;
    public float m_DecelerationTime = 0.0f;
    
    public UnityEngine.Camera m_Camera;
    public UnityEngine.Transform m_CameraTarget;
    
    /// <summary>
    /// Names of layers removed from the ground-check mask in Awake, together with this object's own
    /// layer.
    /// </summary>
    public string[] m_IgnoredLayers;

    [Tooltip("Height of the capsule above the ground")]
    public float m_CapsuleDist = 2.0f;
    [Tooltip("Height max at which the capsule is snapped to the ground")]
    public float m_CapsuleSnapDist = 2.5f;
    [Tooltip("Height change max for snapping the capsule (units per second)")]
    public float m_CapsuleSnapMaxSpeed = 1.0f;

    [System.NonSerialized]
    public bool m_WaypointMotion = false;

    [System.NonSerialized]
	public bool m_FreezeMotion = false;
	[System.NonSerialized]
	public bool m_FreezeCamera = false;

	[System.NonSerialized]
	public Vector3 m_TargetDir = Vector3.zero;
	/// <summary>
	/// Must be assigned before the first Update, because UpdateInputs loops over it without a null
	/// check.
	/// </summary>
	[HideInInspector]
	[System.NonSerialized]
	public ControllerInfo[] m_Controllers;

    private Rigidbody m_RigidBody;
    private CapsuleCollider m_Capsule;

    private Vector2 m_MotionDir;
    private float m_MotionSpeedCoeff;
    private bool m_UpdateMotion;
	private Vector2 m_PrevInput;

    private Vector3 m_CameraPos;
    private Vector3 m_CameraPosOffset;
    private float m_HeightStart;

    private Vector3 m_GroundContactNormal;
    private bool m_IsGrounded;

    private bool m_AnyButtonSwitched = false;
    
    private int m_CheckGroundLayerMask;

    /// <summary>
    /// Flags for buttons that went down this frame on the controller that was read; they are
    /// cleared at the start of each UpdateInputs.
    /// </summary>
    private bool[] m_ButtonSwitched = new bool[(int)E_Button._Count];

    public float GetCurrentSpeed()
    {
        // In waypoint mode the Rigidbody is not driven, so the speed comes from the input
        // coefficient instead of the velocity.
        if (m_WaypointMotion || null == m_RigidBody)
		{
			return m_MotionSpeedCoeff * m_MotionSpeed;
		}
		else
		{
			return m_RigidBody.velocity.magnitude;
		}
    }

	public float GetMaxSpeed()
	{
		return m_WaypointMotion ? m_MotionSpeed : m_MaxSpeed;
	}

	public UnityEngine.Vector2 GetMotionDir()
    {
        return m_MotionDir;
    }

    public float GetMotionSpeedCoeff()
    {
        return m_MotionSpeedCoeff;
    }

    public bool IsGrounded()
    {
        return m_IsGrounded;
    }

    public bool IsAnyButtonSwitched()
    {
        return m_AnyButtonSwitched;
    }

    public bool IsButtonSwitched(E_Button button)
    {
        return m_ButtonSwitched[(int)button];
    }

    public int GetGroundLayerMask()
    {
        return m_CheckGroundLayerMask;
    }
    
    void Awake()
    {
        if (null == m_Camera)
        {
            m_Camera = UnityEngine.Camera.main;
        }
        
        // Starts with all layers set and clears this object's own layer, so the ground casts never
        // hit the character itself.
        m_CheckGroundLayerMask = -1 & ~(1 << this.gameObject.layer);

        foreach (string ignoredLayer in m_IgnoredLayers)
        {
            int mask = UnityEngine.LayerMask.NameToLayer(ignoredLayer);
            m_CheckGroundLayerMask = m_CheckGroundLayerMask & ~(1 << mask);
        }
    }

	void Start ()
    {
        m_RigidBody = GetComponent<Rigidbody>();
        m_Capsule = GetComponent<CapsuleCollider>();

		// Raises the capsule's bottom by m_CapsuleDist and leaves its top where it was. With
		// height 2, center.y 1 and m_CapsuleDist 0.5, the height becomes 1.5 and center.y becomes
		// 1.25, so the capsule spans 0.5 to 2.
		Vector3 capsuleCenterTemp = m_Capsule.center;
		capsuleCenterTemp.y += m_CapsuleDist * 0.5f;
		m_Capsule.center = capsuleCenterTemp;
		m_Capsule.height -= m_CapsuleDist;

        m_CameraPos = m_Camera.transform.position;
        m_CameraPosOffset = m_CameraPos - this.transform.position;
        m_HeightStart = this.transform.position.y;

        UnityEngine.Vector3 currDir = this.transform.forward;
        m_MotionDir.Set(currDir.x, currDir.z);
        // Runs UpdateMotion once with the forward direction as input, so that m_TargetDir is set
        // before any input arrives.
        m_UpdateMotion = true;
        UpdateMotion();
    }
	
	void Update ()
    {
        UpdateInputs();

        if (!m_FreezeMotion)
        {
            if (UnityEngine.Vector3.zero != m_TargetDir)
            {
                this.transform.forward = m_TargetDir;
            }
        }
	}

    void FixedUpdate()
    {
        if (!m_FreezeMotion && !m_WaypointMotion)
        {
            GroundCheck();
            UpdateMotion();
            StickToGroundHelper();
        }
    }
    
    void LateUpdate()
    {
        if (!m_FreezeCamera)
        {
            UpdateCameraFollow();
        }
    }

    private void UpdateInputs()
    {
        m_AnyButtonSwitched = false;
        for (int i = 0; i < (int)E_Button._Count; i++)
        {
            m_ButtonSwitched[i] = false;
        }

        // The first controller with a non-zero stick or a button down this frame decides the
        // motion and ends the loop, so buttons on later controllers are not recorded that frame.
        foreach (ControllerInfo controller in m_Controllers)
        {
            for (int i = 0; i < (int)E_Button._Count; i++)
            {
                if (InputManager.IsButtonDown(controller, (E_Button)i))
                {
                    m_ButtonSwitched[i] = true;
                    m_AnyButtonSwitched = true;
                }
            }

            if (m_FreezeMotion)
                continue;

            UnityEngine.Vector2 newInput = InputManager.GetLeftInputDir(controller);

            if (m_WaypointMotion)
                newInput.y = 0.0f;

            if (UnityEngine.Vector2.zero == newInput && !m_AnyButtonSwitched)
                continue;
            
            if (UnityEngine.Vector2.zero != newInput)
            {
                // Limits how fast the X input changes in waypoint mode. With m_AccelerationTime
                // 0.5 and a 0.02 s frame, X moves at most 0.04 per frame, so going from 0.2 to 1
                // gives 0.24. When the sign changes, m_DecelerationTime is used instead.
                if (m_WaypointMotion && m_AccelerationTime > 0.0f)
                {
                    float newMotionX = newInput.x;
                    float prevMotionX = m_PrevInput.x;
                    float moveDiffX = newMotionX - prevMotionX;
                    float accelerationTime = UnityEngine.Mathf.Sign(newMotionX) == UnityEngine.Mathf.Sign(prevMotionX) ? m_AccelerationTime : m_DecelerationTime;
                    float moveDiffCoef = 1.0f / accelerationTime * UnityEngine.Time.deltaTime;
                    moveDiffX = UnityEngine.Mathf.Min(UnityEngine.Mathf.Abs(moveDiffX), moveDiffCoef) * UnityEngine.Mathf.Sign(moveDiffX);
                    newInput.x = prevMotionX + moveDiffX;
                }

                m_MotionSpeedCoeff = newInput.magnitude;
                // Stores a unit direction and the magnitude separately. A button press with a zero
                // stick skips this step and keeps the previous direction and coefficient.
                m_MotionDir = newInput / m_MotionSpeedCoeff;
                m_UpdateMotion = true;
            }

            m_PrevInput = newInput;

            return;
        }

        // Reached only when no controller had stick input or a button press. m_UpdateMotion stays
        // unset, so the velocity is not rewritten; drag and sleeping in StickToGroundHelper slow
        // the body instead.
        m_MotionSpeedCoeff = 0.0f;
        m_MotionDir = UnityEngine.Vector2.zero;
        m_PrevInput = UnityEngine.Vector2.zero;
    }

    private void UpdateCameraFollow()
    {
        if (null != m_CameraTarget)
        {
            // The camera's height is its start offset plus the character's climb. Its horizontal
            // distance stays the same, and it sits on the line from the camera target through the
            // character, beyond the character, so the character stays between the target and the
            // camera.
            float heightDiff = this.transform.position.y - m_HeightStart;

            Vector3 camTargetPos = m_CameraTarget.position;
            camTargetPos.y += heightDiff;

            Vector3 toChar = this.transform.position - camTargetPos;
            toChar.Normalize();

            Vector3 newCamOffset = m_CameraPosOffset;
            newCamOffset.y = 0.0f;
            Vector3 newCamCenter = this.transform.position + toChar * newCamOffset.magnitude;
            newCamCenter.y = m_CameraPosOffset.y + heightDiff;

            m_Camera.transform.position = newCamCenter;
        }
    }

    private void UpdateMotion()
    {
        if (m_UpdateMotion)
        {
            m_UpdateMotion = false;

            Vector3 desiredMove = UnityEngine.Vector3.zero;
            desiredMove.x = m_MotionDir.x;
            desiredMove.z = m_MotionDir.y;
            // Input X maps to camera right and input Y to camera forward, flattened onto the
            // horizontal plane. Zero input leaves m_TargetDir unchanged.
            desiredMove = m_Camera.transform.forward * desiredMove.z + m_Camera.transform.right * desiredMove.x;
            desiredMove.y = 0f;
            desiredMove.Normalize();

            if (desiredMove != UnityEngine.Vector3.zero)
            {
                m_TargetDir = desiredMove;
            }

            // Velocity is set only while grounded. It is projected onto the ground normal so the
            // speed along a slope stays the same. While airborne, the motion is left to gravity.
            if (m_IsGrounded)
            {
                desiredMove = UnityEngine.Vector3.ProjectOnPlane(desiredMove, m_GroundContactNormal).normalized;
                desiredMove *= m_MotionSpeed * m_MotionSpeedCoeff;

                m_RigidBody.velocity = desiredMove;
            }
        }
    }

    private void GroundCheck()
    {
        RaycastHit hitInfo;

        // The sphere starts at the capsule center and travels far enough for its bottom to reach 2
        // × m_CapsuleDist below the shortened capsule, which is m_CapsuleDist below the collider's
        // original bottom.
        if (Physics.SphereCast(this.transform.position + m_Capsule.center,
                                  m_Capsule.radius,
                                  UnityEngine.Vector3.down,
                                  out hitInfo,
                                  m_Capsule.height * 0.5f - m_Capsule.radius + m_CapsuleDist * 2.0f,
                                  m_CheckGroundLayerMask,
                                  QueryTriggerInteraction.Ignore))
        {
            m_IsGrounded = true;
            m_GroundContactNormal = hitInfo.normal;
        }
        else
        {
            m_IsGrounded = false;
            m_GroundContactNormal = UnityEngine.Vector3.up;
        }
    }

    private void StickToGroundHelper()
    {
        UnityEngine.Vector3 currPos = this.transform.position;

        RaycastHit hitInfo;
        if (Physics.Raycast(currPos + m_Capsule.center,
                              UnityEngine.Vector3.down,
                              out hitInfo,
                              m_Capsule.height * 0.5f + m_CapsuleSnapDist,
                              m_CheckGroundLayerMask,
                              QueryTriggerInteraction.Ignore))
        {
            // desiredHeight is the height of the hit point. The pivot moves toward it by at most
            // m_CapsuleSnapMaxSpeed × fixedDeltaTime per step: with 1.0 and 0.02 s, ground 0.3
            // below is approached at 0.02 per step.
            float desiredHeight = currPos.y + m_Capsule.center.y - hitInfo.distance;
            float heightDiff = desiredHeight - currPos.y;
            float heightCoef = m_CapsuleSnapMaxSpeed * Time.fixedDeltaTime;
            heightDiff = UnityEngine.Mathf.Min(UnityEngine.Mathf.Abs(heightDiff), heightCoef) * UnityEngine.Mathf.Sign(heightDiff);
            currPos.y += heightDiff;
            this.transform.position = currPos;

            // Near the ground the body is held by the snap instead of gravity, with drag to damp
            // leftover velocity, and a slow body with no pending motion update is put to sleep.
            // When no ground is within reach, gravity returns and drag goes back to zero.
            m_RigidBody.useGravity = false;
            m_RigidBody.drag = 5f;

            if (!m_UpdateMotion)
            {
                if (m_RigidBody.velocity.magnitude < 1.0f)
                {
                    m_RigidBody.Sleep();
                }
            }
        }
        else
        {
            m_RigidBody.useGravity = true;
            m_RigidBody.drag = 0.0f;
        }
    }
}
