/*
 * Events reporting that a window opened or closed, tagged with a WindowType; MainWindow is
 * currently the only value.
 */
namespace ExEvent.WindowsEvents
{
    public enum WindowType
    {
        MainWindow
    }

    public class WindowOpened : BaseEvent
    {
        public WindowType Type;

        public static void Call(WindowType type) => InternalCall(new WindowOpened {Type = type});
    }

    public class WindowClosed : BaseEvent
    {
        public WindowType Type;

        public static void Call(WindowType type) => InternalCall(new WindowClosed {Type = type});
    }
}
