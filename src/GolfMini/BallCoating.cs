namespace GolfMini
{
    /// <summary>
    /// Ball surface; picks the ball material. Carried as its int value in the store manifest, so the
    /// order is fixed.
    /// </summary>
    public enum BallCoating
    {
        KR,
        KX,
        KL,
        Clicker
    }
}
