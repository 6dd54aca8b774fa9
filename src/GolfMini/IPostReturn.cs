namespace GolfMini
{
    /// <summary>
    /// Outcome of a login or register call: ReturnCode tells why Ok is false.
    /// </summary>
    public interface IPostReturn
    {
        bool Ok { get; set; }
        int ReturnCode { get; set; }
    }
}
