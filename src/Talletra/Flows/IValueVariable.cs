namespace Talletra.Flows
{
    /// <summary>
    /// A subject that is an observable value (speed, position, bounds...).
    /// </summary>
    public interface IValueVariable<TValue> : IFlowSubject, IObservable<TValue>
    {
    }
}
