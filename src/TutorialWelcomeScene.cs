/*
 * Shows the welcome panel and waits for one of two buttons. Next hides the panel and finishes with
 * true; Skip hands over to Skip().
 */
using DG.Tweening;

public class TutorialWelcomeScene : ITutorialScene
{
    public override void StartScene()
    {
        TutorialFadePanel.ShowWelcomePanel();
        TutorialFadePanel.Instance.WelcomeNextButtonHandler += OnWelcomeNextButton;
        TutorialFadePanel.Instance.TutorialSkipButtonHandler += OnTutorialSkipButton;
    }

    private void OnWelcomeNextButton()
    {
        // Both handlers remove both subscriptions, so once either button fires, the other no
        // longer reaches this scene.
        TutorialFadePanel.Instance.WelcomeNextButtonHandler -= OnWelcomeNextButton;
        TutorialFadePanel.Instance.TutorialSkipButtonHandler -= OnTutorialSkipButton;
        TutorialFadePanel.Hide();

        FinishCallback(true);
    }

    private void OnTutorialSkipButton()
    {
        TutorialFadePanel.Instance.WelcomeNextButtonHandler -= OnWelcomeNextButton;
        TutorialFadePanel.Instance.TutorialSkipButtonHandler -= OnTutorialSkipButton;

        Skip();
    }
}
