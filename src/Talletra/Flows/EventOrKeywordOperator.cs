/*
 * Acts as the event expector after an "Or". It exposes the new subject for choosing the next
 * event, while its context stays the original keyword, so the added event lands on that keyword.
 */
using Talletra.Extend;

namespace Talletra.Flows
{
	public class EventOrKeywordOperator <TEvtBKwd, TSbj, TNewEvtSbj> : IExposeContext<TEvtBKwd>, IFluentInterface, IExpectEventFor<TEvtBKwd, TNewEvtSbj>, IExpectEventBase<TEvtBKwd, TNewEvtSbj>, IExposeSubject<TNewEvtSbj>
		where TEvtBKwd : IEventBuilderKeyword<TSbj>
		where TSbj : IFlowSubject
		where TNewEvtSbj : IFlowSubject
	{
		private ISubjectEventInFlow<TEvtBKwd, TSbj> _subjectEventInFlow;
		private             TNewEvtSbj        _subjectForExpectedEvent;

		public EventOrKeywordOperator(
				ISubjectEventInFlow<TEvtBKwd, TSbj> subjectEventInFlow,
				 TNewEvtSbj subjectForExpectedEvent)
		{
			_subjectEventInFlow = subjectEventInFlow;
			_subjectForExpectedEvent    = subjectForExpectedEvent;
		}

		TNewEvtSbj IExposeSubject<TNewEvtSbj>.GetSubject()
		{
			return _subjectForExpectedEvent;
		}

		TEvtBKwd IExposeContext<TEvtBKwd>.GetContext()
		{
			return _subjectEventInFlow.GetContext();
		}

		/// <summary>
		/// Casts the keyword context to an event expector for the original subject and adds the
		/// event there. For WhenKeywordOperator this subscribes the same keyword, so it fires on
		/// either event. A context that does not implement that interface throws
		/// InvalidCastException.
		/// </summary>
		void IExpectEventBase<TEvtBKwd, TNewEvtSbj>.AddEvent(IEvent anEvent)
		{
			((IExpectEventFor<TEvtBKwd, TSbj>)_subjectEventInFlow.GetContext()).AddEvent(anEvent);
		}
	}
}
