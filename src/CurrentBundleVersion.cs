/// <summary>
/// Holds the bundle version string and a commit identifier, both read-only.
/// </summary>
public static class CurrentBundleVersion {
    public static readonly string version = "2.1.1";
    public static readonly string commit = "";
}
