using Talletra.Flows;

namespace GolfMini
{
    /// <summary>
    /// Raises its event once the screen shows the scene (the loading view has faded out).
    /// </summary>
    public interface IDisplayReadyDetector
    {
        IEvent OnDisplayReadyFlowEvent { get; }
    }
}
