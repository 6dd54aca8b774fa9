namespace Talletra.Extend
{
    /// <summary>
    /// Home of general programming helpers; none are in use (src/Talletra/Flows/HitsEvent.cs only
    /// names it in an alias).
    /// </summary>
    public static class ProgrammingExtensions
    {
    }
}
