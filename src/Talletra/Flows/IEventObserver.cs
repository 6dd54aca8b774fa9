/*
 * Receives the event that occurred; the event is passed in, so one observer can serve several
 * events.
 */
namespace Talletra.Flows
{
	public interface IEventObserver
	{
		void ProcessEvent(IEvent eventWhichOccured);
	}
}
