namespace Talletra.Flows
{
    /// <summary>
    /// A boolean observable that can stand as a flow condition.
    /// </summary>
    public interface IPredicateBase : IObservable<bool>
    {
    }
}
