/*
 * Runs one tutorial step that teaches joystick movement. The step turns off split events, shows
 * the joystick panel with a finger, spawns the player's cell, and waits for the first joystick
 * move. Two seconds after that move it turns off joystick input and moving, removes its handlers
 * and reports completion. The skip button removes the same handlers and skips instead.
 */
using System.Collections;
using UnityEngine;

public class TutorialJoystickMoveScene : ITutorialScene
{
    private bool joystickStartMoveFlag = false;

    public override void StartScene()
    {
        EnableSplitEvents(false);
        TutorialFadePanel.ShowJoystickPanel();
        JoystickFront();
        GameObject joystick = GameObject.FindGameObjectWithTag("Joystick");
        TutorialFinger.Instance.Friction(joystick.GetComponent<RectTransform>(), TutorialFinger.Side.Up);
        // Cleared on each start, so a rerun scene reacts again to its first move.
        joystickStartMoveFlag = false;
        GameBoardTutorial.JoystickMoveHandler += OnJoystickMove;
        GameBoardTutorial.MakeMe(50, Vector3.zero);
        GameBoardTutorial.EnableTouchManagerDoubleClick = false;
        TutorialFadePanel.Instance.TutorialSkipButtonHandler += OnTutorialSkipButton;
    }

    void OnJoystickMove()
    {
        // Only the first move counts, so the two-second timer starts once.
        if (!joystickStartMoveFlag)
        {
            joystickStartMoveFlag = true;
            StartCoroutine(DoJoystickMoveTimer());
            JoystickReset();
            TutorialFadePanel.Hide();
            TutorialFinger.Instance.Hide();
        }
    }

    IEnumerator DoJoystickMoveTimer()
    {
        yield return new WaitForSeconds(2);
        EnableJoystickEvents(false);
        GameBoardTutorial.EnableMoving = false;
        JoystickReset();
        GameBoardTutorial.JoystickMoveHandler -= OnJoystickMove;
        TutorialFadePanel.Instance.TutorialSkipButtonHandler -= OnTutorialSkipButton;
        FinishCallback(true);
    }

    private void OnTutorialSkipButton()
    {
        TutorialFadePanel.Instance.TutorialSkipButtonHandler -= OnTutorialSkipButton;
        GameBoardTutorial.JoystickMoveHandler -= OnJoystickMove;
        Skip();
    }
}
