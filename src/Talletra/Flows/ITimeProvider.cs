/*
 * Returns the time elapsed since startup as a float.
 */
namespace Talletra.Flows
{
    public interface ITimeProvider
    {
        float GetTimeSinceStartup();
    }
}
