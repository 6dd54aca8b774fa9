namespace GolfMini
{
    /// <summary>
    /// Game server the client talks to. Stored as its int value in the ServerEndpoint preference, so
    /// the order is fixed.
    /// </summary>
    public enum EServerEndpoint
    {
        Prod,
        Dev,
        Sam,
        Custom
    }
}
