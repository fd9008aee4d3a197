/*
 * Builds a pool of controllers once, on first use: up to two connected joysticks, then two
 * keyboard layouts. GetNextAvailableController moves the front of ms_Controllers into
 * ms_UsedControllers, and ReleaseController puts a controller back at the front, so the next
 * request gets it again. Each frame, Update advances the axis filters of the handed-out
 * controllers only; this is what keeps their GetInput values current. The static query methods
 * read a ControllerInfo's filters and button names, and the button checks treat a null name as not
 * pressed.
 */
using UnityEngine;
using System.Collections;

public class InputManager : MonoBehaviour
{
    /// <summary>
    /// Controllers not yet handed out, in the order they will be given: pads first, then keyboard
    /// 1, then keyboard 2.
    /// </summary>
    private static System.Collections.ArrayList ms_Controllers;

    /// <summary>
    /// Controllers that have been handed out; only these get their axis filters updated.
    /// </summary>
    private static System.Collections.ArrayList ms_UsedControllers;

    private static bool ms_Initialized = false;

    /// <summary>
    /// Every public entry point that needs the pool calls this first, so the pool exists whichever
    /// of them runs first. Later calls return at once.
    /// </summary>
    private static void InitInputs()
    {
        if (ms_Initialized)
            return;

        ms_Controllers = new System.Collections.ArrayList();

        ms_UsedControllers = new System.Collections.ArrayList();

        // Detect all current connected controllers
        string[] currJoystickNames = UnityEngine.Input.GetJoystickNames();
        // Only the first two reported joysticks are used. Pads are numbered from 1 to build the
        // axis and button names.
        int maxPads = UnityEngine.Mathf.Min(2, currJoystickNames.Length);
        for (int i = 0; i < maxPads; i++)
        {
            int padIndex = i + 1;
            string joyName = currJoystickNames[i];

            UnityEngine.Debug.Log("Detected joystick #" + padIndex + ": " + joyName);

            ControllerInfo playerController = new ControllerInfo();
            playerController.m_IsGamePad = true;

            string leftAxisX = "pad" + padIndex + "_axis0";
            string leftAxisY = "pad" + padIndex + "_axis1";
            playerController.m_LeftAxis = new GamePadAxisFilter(leftAxisX, leftAxisY);

            string rightAxisX = "pad" + padIndex + "_axis3";
            string rightAxisY;
            // Joysticks whose name contains "XBOX" read the right stick Y from axis 4 and map
            // buttons 0 to 5 to A, B, X, Y, LB and RB in order. All other joysticks read axis 2
            // and use a different button layout.
            if (joyName.Contains("XBOX"))
            {
                rightAxisY = "pad" + padIndex + "_axis4";

                playerController.m_ActionButtons[(int)E_Button.A] = string.Format("joystick {0} button 0", padIndex); ;
                playerController.m_ActionButtons[(int)E_Button.B] = string.Format("joystick {0} button 1", padIndex); ;
                playerController.m_ActionButtons[(int)E_Button.X] = string.Format("joystick {0} button 2", padIndex); ;
                playerController.m_ActionButtons[(int)E_Button.Y] = string.Format("joystick {0} button 3", padIndex); ;
                playerController.m_ActionButtons[(int)E_Button.LB] = string.Format("joystick {0} button 4", padIndex); ;
                playerController.m_ActionButtons[(int)E_Button.RB] = string.Format("joystick {0} button 5", padIndex); ;
            }
            else
            {
                rightAxisY = "pad" + padIndex + "_axis2";

                playerController.m_ActionButtons[(int)E_Button.A] = string.Format("joystick {0} button 2", padIndex); ;
                playerController.m_ActionButtons[(int)E_Button.B] = string.Format("joystick {0} button 3", padIndex); ;
                playerController.m_ActionButtons[(int)E_Button.X] = string.Format("joystick {0} button 0", padIndex); ;
                playerController.m_ActionButtons[(int)E_Button.Y] = string.Format("joystick {0} button 1", padIndex); ;
                playerController.m_ActionButtons[(int)E_Button.LB] = string.Format("joystick {0} button 5", padIndex); ;
                playerController.m_ActionButtons[(int)E_Button.RB] = string.Format("joystick {0} button 7", padIndex); ;
            }
            playerController.m_RightAxis = new GamePadAxisFilter(rightAxisX, rightAxisY);

            ms_Controllers.Add(playerController);
        }

        // Add keyboard
        ControllerInfo playerController1 = new ControllerInfo();

        string leftAxis1X = "keyboard1_x";
        string leftAxis1Y = "keyboard1_y";
        playerController1.m_LeftAxis = new KeyboardAxisFilter(leftAxis1X, leftAxis1Y);

        playerController1.m_ActionButtons[(int)E_Button.A] = "space";
        playerController1.m_ActionButtons[(int)E_Button.B] = "enter";
        
        ms_Controllers.Add(playerController1);

        // Add keyboard 2
        ControllerInfo playerController2 = new ControllerInfo();

        string leftAxis2X = "keyboard2_x";
        string leftAxis2Y = "keyboard2_y";
        playerController2.m_LeftAxis = new KeyboardAxisFilter(leftAxis2X, leftAxis2Y);

        playerController2.m_ActionButtons[(int)E_Button.A] = "space";
        playerController2.m_ActionButtons[(int)E_Button.B] = "e";
        
        ms_Controllers.Add(playerController2);

        ms_Initialized = true;
    }

	void Start ()
    {
        InitInputs();
    }

	/// <summary>
	/// Filters are updated with this frame's deltaTime, and a controller's input values change only
	/// while it is in ms_UsedControllers.
	/// </summary>
	void Update ()
    {
        foreach (ControllerInfo controller in ms_UsedControllers)
        {
            if (null != controller.m_LeftAxis)
            {
                controller.m_LeftAxis.Update(UnityEngine.Time.deltaTime);
            }

            if (null != controller.m_RightAxis)
            {
                controller.m_RightAxis.Update(UnityEngine.Time.deltaTime);
            }
        }
	}

    public static int GetNumAvailableControllers()
    {
        InitInputs();
        return ms_Controllers.Count;
    }

    public static ControllerInfo GetNextAvailableController()
    {
        InitInputs();

        // Once the pool is empty this logs an error and returns null. For example, with no pads
        // connected, the third request gets null.
        if (ms_Controllers.Count > 0)
        {
            ControllerInfo controller = (ControllerInfo)ms_Controllers[0];
            ms_Controllers.RemoveAt(0);
            ms_UsedControllers.Add(controller);
            return controller;
        }

		UnityEngine.Debug.LogError("InputManager.GetNextAvailableController: no controller available.");
        return null;
    }

    /// <summary>
    /// Does nothing before the pool exists. The released controller is inserted at index 0, so it
    /// is the next one handed out. Nothing checks for duplicates, so releasing the same controller
    /// twice adds it twice.
    /// </summary>
    public static void ReleaseController(ControllerInfo controller)
    {
        if (!ms_Initialized)
            return;

        ms_Controllers.Insert(0, controller);
        ms_UsedControllers.Remove(controller);
    }

    public static UnityEngine.Vector2 GetLeftInputDir(ControllerInfo controller)
    {
        return null != controller.m_LeftAxis ? controller.m_LeftAxis.GetInput() : UnityEngine.Vector2.zero;
    }

    public static UnityEngine.Vector2 GetRightInputDir(ControllerInfo controller)
    {
        return null != controller.m_RightAxis ? controller.m_RightAxis.GetInput() : UnityEngine.Vector2.zero;
    }

    /// <summary>
    /// The Any* checks scan every mapped button and return true on the first match. A null button
    /// array reads as no press.
    /// </summary>
    public static bool IsAnyButtonDown(ControllerInfo controller)
    {
        return null != controller.m_ActionButtons ? IsButtonDownInternal(controller.m_ActionButtons) : false;
    }

    public static bool IsAnyButtonHeldDown(ControllerInfo controller)
    {
        return null != controller.m_ActionButtons ? IsButtonHeldDownInternal(controller.m_ActionButtons) : false;
    }

    public static bool IsAnyButtonUp(ControllerInfo controller)
    {
        return null != controller.m_ActionButtons ? IsButtonUpInternal(controller.m_ActionButtons) : false;
    }

    /// <summary>
    /// The button value indexes the name array directly, so passing E_Button._Count is out of
    /// range.
    /// </summary>
    public static bool IsButtonDown(ControllerInfo controller, E_Button button)
    {
        return null != controller.m_ActionButtons ? IsButtonDownInternal(controller.m_ActionButtons[(int)button]) : false;
    }

    public static bool IsButtonHeldDown(ControllerInfo controller, E_Button button)
    {
        return null != controller.m_ActionButtons ? IsButtonHeldDownInternal(controller.m_ActionButtons[(int)button]) : false;
    }

    public static bool IsButtonUp(ControllerInfo controller, E_Button button)
    {
        return null != controller.m_ActionButtons ? IsButtonUpInternal(controller.m_ActionButtons[(int)button]) : false;
    }
    
    /// <summary>
    /// GetKeyDown is true only on the frame the key goes down. GetKey, used below, is true while
    /// the key is held, and GetKeyUp only on the frame it is released.
    /// </summary>
    private static bool IsButtonDownInternal(string button)
    {
        return null != button ? UnityEngine.Input.GetKeyDown(button) : false;
    }
    
    private static bool IsButtonDownInternal(string[] buttons)
    {
        foreach (string button in buttons)
        {
            if (IsButtonDownInternal(button))
                return true;
        }

        return false;
    }

    private static bool IsButtonHeldDownInternal(string button)
    {
        return null != button ? UnityEngine.Input.GetKey(button) : false;
    }

    private static bool IsButtonHeldDownInternal(string[] buttons)
    {
        foreach (string button in buttons)
        {
            if (IsButtonHeldDownInternal(button))
                return true;
        }

        return false;
    }

    private static bool IsButtonUpInternal(string button)
    {
        return null != button ? UnityEngine.Input.GetKeyUp(button) : false;
    }

    private static bool IsButtonUpInternal(string[] buttons)
    {
        foreach (string button in buttons)
        {
            if (IsButtonUpInternal(button))
                return true;
        }

        return false;
    }
}
