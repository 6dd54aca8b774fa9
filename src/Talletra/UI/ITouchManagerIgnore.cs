namespace Talletra.UI
{
    /// <summary>
    /// Tells the TouchManager when a touch is on a UI control, so the areas under it get no touch.
    /// </summary>
    public interface ITouchManagerIgnore
    {
        bool ThereIsATouchOnAUIControl();
    }
}
