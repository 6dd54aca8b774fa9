// Stand-in for the I2 Localization asset's I2.Loc namespace: the game only imports it (`using I2.Loc;`)
// and uses nothing from it, so one empty type makes the namespace exist.
namespace I2.Loc
{
    internal static class ImportedOnly { }
}
