/// <summary>
/// Holds a new and a current value that can be zeroed, copied, compared against a threshold and
/// decayed by a lerp factor.
/// </summary>
public interface IInertiaValue
{
    bool IsNewValueZero();
    void SetValueToZero();
    void SetObserver(IInertiaValueObserver observer);
    void CopyNewValueToValue();

    bool IsAbsMagnitudeGreaterThan(float _minValueTriggeringInertia);
    void ApplyInertia(float lerpValue);
}
