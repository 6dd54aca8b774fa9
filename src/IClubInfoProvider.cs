/// <summary>
/// Reports whether the club controls are currently enabled.
/// </summary>
public interface IClubInfoProvider
{
    bool AreClubControlsEnabled { get; }
}
