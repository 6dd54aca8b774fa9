/// <summary>
/// Common check for whether the user is currently giving input through a control.
/// </summary>
public interface IUIControls
{
    bool IsUserGivingInput();
}
