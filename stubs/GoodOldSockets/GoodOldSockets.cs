// Stand-in for the GoodOldSockets plugin (namespace GoodOldSockets): the game only imports it (`using GoodOldSockets;`) and uses nothing from it,
// so one empty type makes the namespace exist.
namespace GoodOldSockets
{
    internal static class ImportedOnly { }
}
