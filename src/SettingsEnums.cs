/// <summary>
/// Ordered: each level turns off more than the one before (BatterySavingHelper compares with less-than);
/// the settings dropdown index is cast to it.
/// </summary>
public enum BatterySavingType
{
    None = 0,
    DeformationDisabled = 1,
    FoodEffectsDisabled = 2,
    FrameRateLimit = 3
}

/// <summary>
/// Battle background, stored as an int in PlayerPrefs "Back".
/// </summary>
public enum Back
{
    Dark = 0,
    Light = 1,
    Grid = 2,
    Space = 3
}
