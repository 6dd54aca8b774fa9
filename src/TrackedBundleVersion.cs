/// <summary>
/// The bundle version of this build, as the bundle version checker generates it.
/// </summary>
public class TrackedBundleVersion
{
    public TrackedBundleVersionInfo current = new TrackedBundleVersionInfo { version = "1.0.0", index = 0 };
}

public class TrackedBundleVersionInfo
{
    public string version;
    public int index;
}
