/*
 * Exposes the flow event that signals the club has just hit the ball.
 */
using Talletra.Flows;

public interface IClubControlsFlowEvents
{
	IEvent BallWasJustHit { get; }
}
