namespace GolfMini
{
    /// <summary>
    /// How an account signs in; sent to the server as its int value ("auth", "autologin").
    /// </summary>
    public enum ELoginType
    {
        Password,
        GameCenter,
        GooglePlayGameServices,
        DeviceToken
    }
}
