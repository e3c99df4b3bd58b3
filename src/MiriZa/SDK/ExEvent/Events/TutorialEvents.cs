namespace ExEvent.TutorialEvents
{
    public class TutorialStarted : BaseEvent
    {
        public static void Call() => InternalCall(new TutorialStarted());
    }

    public class TutorialSkipped : BaseEvent
    {
        public static void Call() => InternalCall(new TutorialSkipped());
    }

    public class TutorialFinished : BaseEvent
    {
        public static void Call() => InternalCall(new TutorialFinished());
    }

    /// <summary>
    /// The tutorial reached its last scene, where the player may start a real game.
    /// </summary>
    public class TutorialPlayScene : BaseEvent
    {
        public static void Call() => InternalCall(new TutorialPlayScene());
    }
}
