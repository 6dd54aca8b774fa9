/*
 * Declares a preference that can put itself back to its default value.
 */
namespace GolfMini
{
    public interface IGMPreference
    {
        void ResetToDefault();
    }
}
