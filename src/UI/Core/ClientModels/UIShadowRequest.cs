namespace UI.Core.ClientModels
{
    /// <summary>
    /// Asks the UI manager for a dim shadow under a window while it is open.
    /// </summary>
    public class UIShadowRequest
    {
        public readonly CUICanvas Canvas;

        public UIShadowRequest(CUICanvas canvas)
        {
            Canvas = canvas;
        }
    }
}
