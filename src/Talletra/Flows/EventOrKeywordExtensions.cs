/*
 * Adds the fluent "Or" step, which lets one keyword listen for more than one event, for both When
 * and event-action keywords. The bare form keeps the previous subject for the next event, and the
 * argument form names a new subject. Each returns an EventOrKeywordOperator. That operator
 * forwards the next event to the same keyword, so any of the events can trigger the flow.
 */
namespace Talletra.Flows
{
	public static class EventOrKeywordExtensions
	{
		/// <summary>
		/// Next event is expected on the same subject as the previous one.
		/// </summary>
		public static IExpectEventFor<IWhenKeyword<TSbj>, TSbj> Or<TSbj>(this ISubjectEventInFlow<IWhenKeyword<TSbj>, TSbj> subjectEventInFlow)
				where TSbj : IFlowSubject
		{
			return new EventOrKeywordOperator<IWhenKeyword<TSbj>, TSbj, TSbj>(
					subjectEventInFlow,
					subjectEventInFlow.GetSubject());
		}

		/// <summary>
		/// Next event is expected on otherSubject. The keyword's own subject type stays TPrevSbj.
		/// </summary>
		public static IExpectEventFor<IWhenKeyword<TPrevSbj>, TNewEvtSbj> Or<TPrevSbj, TNewEvtSbj>(
				this ISubjectEventInFlow<IWhenKeyword<TPrevSbj>, TPrevSbj> subjectEventInFlow,
				TNewEvtSbj otherSubject)
				where TPrevSbj : IFlowSubject
				where TNewEvtSbj : IFlowSubject
		{
			return new EventOrKeywordOperator<IWhenKeyword<TPrevSbj>, TPrevSbj, TNewEvtSbj>(
					subjectEventInFlow,
					otherSubject);
		}



		/// <summary>
		/// Event-action counterpart of the same-subject Or.
		/// </summary>
		public static IExpectEventFor<IEventActionKeyword<TFC, TSbj>, TSbj> Or<TFC, TSbj>(this ISubjectEventInFlow<IEventActionKeyword<TFC, TSbj>, TSbj> subjectEventInFlow)
				where TSbj : IFlowSubject
				where TFC  : IFlowBaseKeyword
		{
			return new EventOrKeywordOperator<IEventActionKeyword<TFC, TSbj>, TSbj, TSbj>(
					subjectEventInFlow,
					subjectEventInFlow.GetSubject());
		}

		/// <summary>
		/// Event-action counterpart of the new-subject Or.
		/// </summary>
		public static IExpectEventFor<IEventActionKeyword<TFC, TPrevSbj>, TNewEvTSbj> Or<TFC, TPrevSbj, TNewEvTSbj>(
				this ISubjectEventInFlow<IEventActionKeyword<TFC, TPrevSbj>, TPrevSbj> subjectEventInFlow,
				TNewEvTSbj otherSubject)
				where TNewEvTSbj : IFlowSubject
				where TPrevSbj : IFlowSubject
				where TFC : IFlowBaseKeyword
		{
			return new EventOrKeywordOperator<IEventActionKeyword<TFC, TPrevSbj>, TPrevSbj, TNewEvTSbj>(
					subjectEventInFlow,
					otherSubject);
		}
	}
}
