/*
 * Records one event in a flow step. Each constructor copies the subject and context from the
 * expector and then calls its AddEvent, so the event is registered during construction. The two
 * constructors differ only in the expector type: present event or past event.
 */
namespace Talletra.Flows.Extend
{
    public class EventInFlow<TContext, TSubject> : IExposeSubject<TSubject>, IExposeContext<TContext>, ISubjectEventInFlow<TContext, TSubject>
    where TContext : IFlowBaseKeyword
    where TSubject : IFlowSubject
    {
        private TSubject _subject;
        private TContext _context;

        public EventInFlow(IExpectEventFor<TContext, TSubject> eventExpector, IEvent simpleEvent)
        {
            _subject = eventExpector.GetSubject();
            _context = eventExpector.GetContext();
            eventExpector.AddEvent(simpleEvent);
        }

        public EventInFlow(IExpectPastEventFor<TContext, TSubject> eventExpector, IEvent simpleEvent)
        {
            _subject = eventExpector.GetSubject();
            _context = eventExpector.GetContext();
            eventExpector.AddEvent(simpleEvent);
        }

        TSubject IExposeSubject<TSubject>.GetSubject()
        {
            return _subject;
        }

        TContext IExposeContext<TContext>.GetContext()
        {
            return _context;
        }

    }

}
