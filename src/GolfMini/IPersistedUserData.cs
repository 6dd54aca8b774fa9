using System.Collections.Generic;

namespace GolfMini
{
    /// <summary>
    /// The account data that is kept on the device between launches; only these members are saved.
    /// </summary>
    public interface IPersistedUserData
    {
        int Id { get; set; }
        string Token { get; set; }
        string DisplayName { get; set; }
        int Credits { get; set; }
        int GoldCredits { get; set; }
        int LadderPoints { get; set; }
        List<int> Balls { get; set; }
        int BallCapacity { get; set; }
        List<int> Courses { get; set; }
        List<int> Clubs { get; set; }
    }
}
