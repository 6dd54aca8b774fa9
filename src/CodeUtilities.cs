/// <summary>
/// Static helper with a generic swap for two value-type variables passed by reference.
/// </summary>
public class CodeUtilities
{
    private CodeUtilities() { }

    public static void SwapValues<T>(ref T varA, ref T varB) where T : struct
    {
        T tmp = varA;
        varA = varB;
        varB = tmp;
    }
}
