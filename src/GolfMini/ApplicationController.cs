/*
 * Shuts down the API socket before quitting the Unity application.
 */
namespace GolfMini
{
    public class ApplicationController
    {
        APIAccessor _apiAccessor;

        public ApplicationController(APIAccessor apiAccessor)
        {
            _apiAccessor = apiAccessor;
        }

        public void ExitGame() {
            _apiAccessor.Socket.Shutdown();
            UnityEngine.Application.Quit();
        }
    }
}
