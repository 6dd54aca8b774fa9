/*
 * Limits a flow so that it runs only once after each occurrence of an event. The extension methods
 * build a ForTheFirstTimeSinceOperator on the If or When context, and the operator's constructor
 * registers itself with that context. The event is attached later through AddEvent, which also
 * subscribes the operator to it. The base keyword calls RegisterBaseOperatorExecution before each
 * run, and each occurrence of the event clears the flag so that the next run is allowed again.
 */
using System;

namespace Talletra.Flows
{
    public static class ForTheFirstTimeSinceExtensions
    {
        public static IExpectPastEventFor<IIFKeyword, TSubject> ForTheFirstTimeSince<TBaseSubject, TSubject>(this ISubjectKeywordAttributeInFlow<IIFKeyword, TBaseSubject> subjectPredicate, TSubject eventSubject)
            where TBaseSubject : IFlowSubject
            where TSubject : IFlowSubject
        {
            return new ForTheFirstTimeSinceOperator<IIFKeyword, TSubject>(subjectPredicate.GetContext(), eventSubject);
        }

        public static IExpectPastEventFor<IWhenKeyword<TBaseSubject>, TSubject> ForTheFirstTimeSince<TBaseSubject, TSubject>(this ISubjectKeywordAttributeInFlow<IWhenKeyword<TBaseSubject>, TBaseSubject> subjectPredicate, TSubject eventSubject)
            where TBaseSubject : IFlowSubject
            where TSubject : IFlowSubject
        {
            return new ForTheFirstTimeSinceOperator<IWhenKeyword<TBaseSubject>, TSubject>(subjectPredicate.GetContext(), eventSubject);
        }

    }

    public class ForTheFirstTimeSinceOperator<TContext, TSubject> : IEventObserver, IForTheFirstTimeSinceOperator_ForBaseOperator, IExpectPastEventFor<TContext, TSubject>
    where TContext : IFlowBaseKeyword
    where TSubject : IFlowSubject
    {
        /// <summary>
        /// False at construction, so the first run is allowed even if the event has never occurred.
        /// </summary>
        private bool _hasBaseFlowAlreadyExecutedSinceEvent;
        private TSubject _subject;
        private TContext _context;
        private IEvent _event;

        public ForTheFirstTimeSinceOperator(TContext context, TSubject subject)
        {
            _context = context;
            _subject = subject;
            context.SetForTheFirstTimeSinceOperator(this);
        }

        void IExpectEventBase<TContext, TSubject>.AddEvent(IEvent anEvent)
        {
            _event = anEvent;
            anEvent.Subscribe(this);
        }

        TSubject IExposeSubject<TSubject>.GetSubject()
        {
            return _subject;
        }

        TContext IExposeContext<TContext>.GetContext()
        {
            return _context;
        }

        void IEventObserver.ProcessEvent(IEvent eventWhichOccured)
        {
            _hasBaseFlowAlreadyExecutedSinceEvent = false;
        }

        bool IForTheFirstTimeSinceOperator_ForBaseOperator.RegisterBaseOperatorExecution()
        {
            // Returns true only for the first call after construction or after an event:
            // successive calls yield true, false, false, and after an event true again.
            var output = !_hasBaseFlowAlreadyExecutedSinceEvent;
            _hasBaseFlowAlreadyExecutedSinceEvent = true;
            return output;
        }

        string INamedObject.GetName()
        {
            return String.Format("for the first time since {0}", _event.GetName());
        }
    }

}
