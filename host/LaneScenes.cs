namespace GolfMini.Host
{
    /// <summary>The lane scenes and the prefabs the lanes load.</summary>
    public static class LaneScenes
    {
        public static void Register()
        {
        }
    }
}
