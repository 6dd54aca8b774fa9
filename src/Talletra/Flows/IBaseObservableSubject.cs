/*
 * Marker for flow subjects that are also IBaseObservable; adds no members.
 */
namespace Talletra.Flows
{
    public interface IBaseObservableSubject : IFlowSubject, IBaseObservable
    {
    }
}
