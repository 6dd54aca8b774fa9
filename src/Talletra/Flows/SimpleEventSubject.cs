/*
 * Flow subject that wraps an event and takes its name from that event on each request.
 */
namespace Talletra.Flows
{
    public class SimpleEventSubject : IFlowSubject
    {
        private IEvent _event;

        public SimpleEventSubject(IEvent theEvent)
        {
            _event = theEvent;
        }

        string INamedObject.GetName()
        {
            return _event.GetName();
        }
    }
}
