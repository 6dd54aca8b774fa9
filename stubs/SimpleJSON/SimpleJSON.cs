// Stand-in for the SimpleJSON library (namespace SimpleJSON): the game only imports it (`using SimpleJSON;`) and uses nothing from it,
// so one empty type makes the namespace exist.
namespace SimpleJSON
{
    internal static class ImportedOnly { }
}
