/*
 * Turns an event into a flow step. Both overloads, one for present-event expectors and one for
 * past-event expectors, build an EventInFlow, whose constructor registers the event with the
 * expector and keeps its subject and context.
 */
namespace Talletra.Flows.Extend
{
    public static class CreateEventInFlowExtension
    {
        public static ISubjectEventInFlow<TContext, TSubject> CreateEventInFlow<TContext, TSubject>(this IExpectEventFor<TContext, TSubject> eventExpector, IEvent simpleEvent)
        where TContext : IFlowBaseKeyword
        where TSubject : IFlowSubject
        {
            return new EventInFlow<TContext, TSubject>(eventExpector, simpleEvent);
        }

        public static ISubjectEventInFlow<TContext, TSubject> CreateEventInFlow<TContext, TSubject>(this IExpectPastEventFor<TContext, TSubject> eventExpector, IEvent simpleEvent)
        where TContext : IFlowBaseKeyword
        where TSubject : IFlowSubject
        {
            return new EventInFlow<TContext, TSubject>(eventExpector, simpleEvent);
        }
    }
}
