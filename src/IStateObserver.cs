/*
 * Names the shared state entries and camera modes, and defines the observer that receives each new
 * state value as an untyped object it must cast by name.
 */
using Talletra.Flows;

public enum StateName
{
    LoadSceneCount,
    ClubAnchorPointPosition,
    AreClubControlsEnabled,
	BallMoving,
    MainCameraMode
}

public enum MainCameraMode
{
    Hitting,
    LookBall
}

public interface IStateObserver
{
    void NewState(StateName name, object state);
}
