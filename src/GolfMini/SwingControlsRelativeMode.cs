namespace GolfMini
{
    /// <summary>
    /// What swing input is measured against: screen height, screen density, or raw pixels.
    /// </summary>
    public enum SwingControlsRelativeMode
    {
        Screen,
        DPI,
        None
    }
}
