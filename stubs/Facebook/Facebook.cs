// Stand-in for the Facebook SDK for Unity (namespace Facebook): the game only imports it (`using Facebook;`) and uses nothing from it,
// so one empty type makes the namespace exist.
namespace Facebook
{
    internal static class ImportedOnly { }
}
