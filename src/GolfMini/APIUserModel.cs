/*
 * Holds the account fields that login and register responses carry, and that socket auto or token
 * logins deliver; the controller copies them into the account model with Account.Clear.
 */
using System.Collections.Generic;

namespace GolfMini
{
    public class APIUserModel : IPersistedUserData
    {
        public int Id { set; get; }

        public string Token { set; get; }

        public string DisplayName { set; get; }
        public int Credits { set; get; }
        public int GoldCredits { set; get; }
        public int LadderPoints { set; get; }

        public List<int> Balls { set; get; }
        public int BallCapacity { set; get; }

        public List<int> Courses { set; get; }
        public List<int> Clubs { set; get; }
    }
}
