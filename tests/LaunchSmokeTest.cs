using Xunit;

namespace GolfMini.Tests
{
    public class LaunchSmokeTest : GameTest
    {
        [Fact]
        public void Launch()
        {
            LaunchToMenu();
            Assert.Equal(1, Received("ac:tr"));
            Relaunch();
            Assert.Equal(1, Received("ac:tl"));
        }
    }
}
