using Talletra.Flows;
using Talletra.Flows.Extend;

/// <summary>
/// Provides To keyword extensions for ClubControls flow events
/// </summary>
public static class ClubControlsExtensions 
{
	/// <summary>
	/// Expect the subject's BallWasJustHit event.
	/// </summary>
	/// <returns>A wrapper around the event, which allows to setup transformations, additional expectations, and actions</returns>
	/// <param name="eventExpector">Event expector.</param>
	/// <typeparam name="TContext">The context.</typeparam>
	public static ISubjectEventInFlow<TContext, ClubControls> BallWasJustHit<TContext>(this IExpectEventFor<TContext, ClubControls> eventExpector) where TContext:IFlowBaseKeyword
	{
		// The cast relies on ClubControls implementing IClubControlsFlowEvents explicitly; the
		// event is only reachable through the interface.
		return eventExpector.CreateEventInFlow(((IClubControlsFlowEvents)eventExpector.GetSubject()).BallWasJustHit);
	}
}
