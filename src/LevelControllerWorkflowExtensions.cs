/*
 * Lets flow definitions wait for LevelController events: each method takes the subject from the
 * event expector and wraps one of its SimpleEvent properties as a flow event.
 */
using Talletra.Flows;
using Talletra.Flows.Extend;


public static class LevelControllerWorkflowExtensions
{
    public static ISubjectEventInFlow<TContext, LevelController> IsAboutToResetBall<TContext>(this IExpectEventFor<TContext, LevelController> eventExpector) where TContext: IFlowBaseKeyword
    {
        return eventExpector.CreateEventInFlow(eventExpector.GetSubject().IsAboutToResetBall);
    }

    public static ISubjectEventInFlow<TContext, LevelController> IsAboutToRepositionOrResetBall<TContext>(this IExpectEventFor<TContext, LevelController> eventExpector) where TContext : IFlowBaseKeyword
    {
        return eventExpector.CreateEventInFlow(eventExpector.GetSubject().IsAboutToRepositionOrResetBall);
    }

    public static ISubjectEventInFlow<TContext, LevelController> BallWasResetOrRepositionned<TContext>(this IExpectEventFor<TContext, LevelController> eventExpector) where TContext : IFlowBaseKeyword
    {
        return eventExpector.CreateEventInFlow(eventExpector.GetSubject().BallWasResetOrRepositionned);
    }

    /// <summary>
    /// Overload for past-event expectors, letting a flow react to a reset or reposition that has
    /// already happened.
    /// </summary>
    public static ISubjectEventInFlow<TContext, LevelController> BallWasResetOrRepositionned<TContext>(this IExpectPastEventFor<TContext, LevelController> eventExpector) where TContext : IFlowBaseKeyword
    {
        return eventExpector.CreateEventInFlow(eventExpector.GetSubject().BallWasResetOrRepositionned);
    } 

    /// <summary>
    /// LevelReady exists only for past-event expectors.
    /// </summary>
    public static ISubjectEventInFlow<TContext, LevelController> LevelReady<TContext>(this IExpectPastEventFor<TContext, LevelController> eventExpector) where TContext : IFlowBaseKeyword
    {
        return eventExpector.CreateEventInFlow(eventExpector.GetSubject().LevelReady);
    }
}
