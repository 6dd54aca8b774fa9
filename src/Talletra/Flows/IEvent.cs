/*
 * Named event that event observers subscribe to and unsubscribe from; both calls are hidden from
 * editor completion.
 */
using System.ComponentModel;

namespace Talletra.Flows
{
    public interface IEvent : INamedObject
	{
        [EditorBrowsable(EditorBrowsableState.Never)]
        void Subscribe(IEventObserver observer);
        [EditorBrowsable(EditorBrowsableState.Never)]
        void UnSubscribe(IEventObserver observer);
	}
}
