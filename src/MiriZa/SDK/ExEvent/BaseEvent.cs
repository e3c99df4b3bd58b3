/*
 * Base for event types, which raise themselves through the shared EventDispatcher either
 * synchronously or through CallAsync.
 */
namespace ExEvent
{
    public abstract class BaseEvent
    {
        protected static void InternalCall(BaseEvent e)
        {
            EventDispatcher.Instance.Call(e, false);
        }

        protected static void InternalCallAsync(BaseEvent e)
        {
            EventDispatcher.Instance.CallAsync(e);
        }
    }
}
