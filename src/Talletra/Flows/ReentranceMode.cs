namespace Talletra.Flows
{
    /// <summary>
    /// What a trigger does while an earlier run of the same flow is still in progress.
    /// </summary>
    public enum ReentranceMode
    {
        /// <summary>
        /// The trigger is dropped.
        /// </summary>
        Drop,
        /// <summary>
        /// The flow runs again, nested in (alongside) the run in progress.
        /// </summary>
        Stack
    }
}
