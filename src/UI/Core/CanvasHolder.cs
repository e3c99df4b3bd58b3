/*
 * Holds a UICanvas together with its CUICanvas in two public fields.
 */
namespace UI.Core
{
    internal class CanvasHolder
    {
        public UICanvas Canvas;
        public CUICanvas Contract;
    }
}
