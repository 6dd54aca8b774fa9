namespace GolfMini.Model
{
    /// <summary>
    /// Lane surface. Only Eternit lanes are playable.
    /// </summary>
    public enum LaneType
    {
        Eternit,
        ArtificialGrass
    }
}
