namespace UI.Windows.GameControlsWindow
{
    /// <summary>
    /// What the split button does: split the cells (initial) or shoot mass.
    /// </summary>
    public enum ButtonModeType
    {
        Split,
        Shoot
    }
}
