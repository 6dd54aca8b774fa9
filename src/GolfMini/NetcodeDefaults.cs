namespace GolfMini
{
    public static class NetcodeDefaults
    {
        /// <summary>
        /// Default of the ServerEndpoint preference.
        /// </summary>
        public static EServerEndpoint ServerEndpoint = EServerEndpoint.Prod;
    }
}
