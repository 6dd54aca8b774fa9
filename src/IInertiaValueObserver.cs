/// <summary>
/// Callbacks for an update made while inertia is enabled and for one made while it is disabled.
/// </summary>
public interface IInertiaValueObserver
{
    void UpdateEnabled();
	void UpdateDisabled();
}
