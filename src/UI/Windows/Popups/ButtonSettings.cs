/*
 * Type and optional label for one common popup button.
 */
namespace UI.Windows.Popups
{
    public class ButtonSettings
    {
        public ButtonType Type;
        public string Text;
    }
}
