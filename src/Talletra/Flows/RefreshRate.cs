namespace Talletra.Flows
{
    /// <summary>
    /// Which player-loop callback steps a progressive action.
    /// </summary>
    public enum RefreshRate
    {
        EveryUpdate,
        EveryFixedUpdate
    }
}
