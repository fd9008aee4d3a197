/*
 * Sets three joystick names on Host before creating InputManager, then takes controllers, sets
 * keys and axes through Host and reads InputManager's static queries. Controllers come out in a
 * fixed order, two gamepads with their own button maps followed by two keyboards, and a released
 * controller is handed out again. Button queries tell apart the frame a key goes down, the later
 * frames it is held and the frame it is released.
 */
using UnityEngine;
using Xunit;

// InputManager's controllers, button maps, filters and buttons.
public class InputTests
{
    public InputTests()
    {
        TestScene.Reset();
        // Three pad names are given, yet only two pads count, for four controllers in all.
        Host.SetJoystickNames("XBOX 360 Controller", "Generic Pad", "Third Pad");
        TestScene.Make<InputManager>("InputManager");
    }

    [Fact]
    public void TwoPadsAndTwoKeyboardsAreTakenInTurnAndReleased()
    {
        Assert.Equal(4, InputManager.GetNumAvailableControllers());

        ControllerInfo xbox = InputManager.GetNextAvailableController();
        ControllerInfo pad = InputManager.GetNextAvailableController();
        ControllerInfo keyboard1 = InputManager.GetNextAvailableController();
        ControllerInfo keyboard2 = InputManager.GetNextAvailableController();

        Assert.True(xbox.m_IsGamePad);
        // The Xbox pad and the generic pad map the same buttons to different numbers: A is 0 and
        // 2, RB is 5 and 7.
        Assert.Equal("joystick 1 button 0", xbox.m_ActionButtons[(int)E_Button.A]);
        Assert.Equal("joystick 1 button 5", xbox.m_ActionButtons[(int)E_Button.RB]);
        Assert.Equal("joystick 2 button 2", pad.m_ActionButtons[(int)E_Button.A]);
        Assert.Equal("joystick 2 button 7", pad.m_ActionButtons[(int)E_Button.RB]);
        Assert.False(keyboard1.m_IsGamePad);
        Assert.Equal("enter", keyboard1.m_ActionButtons[(int)E_Button.B]);
        Assert.Equal("e", keyboard2.m_ActionButtons[(int)E_Button.B]);
        Assert.Equal(0, InputManager.GetNumAvailableControllers());
        Assert.Null(InputManager.GetNextAvailableController());

        // Releasing the pad makes it the one available controller, and the next request returns
        // the same object.
        InputManager.ReleaseController(pad);
        Assert.Same(pad, InputManager.GetNextAvailableController());
    }

    [Fact]
    public void ButtonsAreDownOnTheirFirstFrameHeldThenUp()
    {
        InputManager.GetNextAvailableController();
        InputManager.GetNextAvailableController();
        ControllerInfo keyboard = InputManager.GetNextAvailableController();

        Host.SetKey("enter", true);
        Assert.True(InputManager.IsButtonDown(keyboard, E_Button.B));
        Assert.True(InputManager.IsAnyButtonDown(keyboard));
        Assert.False(InputManager.IsButtonDown(keyboard, E_Button.A));
        // After one frame the key is no longer down but held down; releasing it makes it up and no
        // longer held.
        TestScene.Frames(1);
        Assert.False(InputManager.IsAnyButtonDown(keyboard));
        Assert.True(InputManager.IsButtonHeldDown(keyboard, E_Button.B));
        Assert.True(InputManager.IsAnyButtonHeldDown(keyboard));

        Host.SetKey("enter", false);
        Assert.True(InputManager.IsButtonUp(keyboard, E_Button.B));
        Assert.True(InputManager.IsAnyButtonUp(keyboard));
        Assert.False(InputManager.IsAnyButtonHeldDown(keyboard));
        Assert.False(InputManager.IsButtonDown(keyboard, E_Button.X)); // no key for X
    }

    [Fact]
    public void GamePadStickHasADeadZoneAndKeyboardAxesPassThrough()
    {
        ControllerInfo xbox = InputManager.GetNextAvailableController();
        InputManager.GetNextAvailableController();
        ControllerInfo keyboard = InputManager.GetNextAvailableController();

        // A stick value of 0.4 reads as zero and 0.75 reads as 0.5, which fits a 0.5 dead zone
        // with the rest rescaled: (0.75 − 0.5) / (1 − 0.5) = 0.5. The keyboard axis passes through
        // unchanged.
        Host.SetAxis("pad1_axis0", 0.4f);
        Host.SetAxis("keyboard1_y", -1.0f);
        TestScene.Frames(1);
        Assert.Equal(Vector2.zero, InputManager.GetLeftInputDir(xbox));
        Assert.Equal(new Vector2(0.0f, -1.0f), InputManager.GetLeftInputDir(keyboard));
        Assert.Equal(Vector2.zero, InputManager.GetRightInputDir(keyboard));

        Host.SetAxis("pad1_axis0", 0.75f);
        // pad1_axis4 drives the pad's right stick vertically and reads back as (0, −1).
        Host.SetAxis("pad1_axis4", -1.0f);
        TestScene.Frames(1);
        Assert.Equal(new Vector2(0.5f, 0.0f), InputManager.GetLeftInputDir(xbox));
        Assert.Equal(new Vector2(0.0f, -1.0f), InputManager.GetRightInputDir(xbox));
    }
}
