using Talletra.Extend;

namespace Talletra.UI
{
    /// <summary>
    /// Text of a UI control as an observable (control edits) and an observer (values shown).
    /// </summary>
    public interface IUITextProperty : IObservable<string>, IObserver<string>, IFluentInterface
    {
    }
}
