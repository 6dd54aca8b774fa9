/// <summary>
/// Callback contract notified when the ball has just been hit by the club.
/// </summary>
public interface IClubHitObserver
{
	void BallWasJustHit();
}
