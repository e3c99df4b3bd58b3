/*
 * One event with no arguments, raised through InternalCall when social authentication finishes.
 */
namespace ExEvent.SocialEvents
{
    public class SocialFinishedAuth : BaseEvent
    {
        public static void Call() => InternalCall(new SocialFinishedAuth());
    }
}
