/// <summary>
/// Holds the bundle version string as one read-only static value.
/// </summary>
public static class CurrentBundleVersion
{
    public static readonly string version = "1.0.5";
}
