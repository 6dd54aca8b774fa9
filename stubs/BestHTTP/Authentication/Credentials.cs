// Stand-in for BestHTTP's BestHTTP.Authentication.Credentials: the game sets them on its requests; the
// stand-in sends no Authorization header (the server stand-in checks none), so they hold nothing.
namespace BestHTTP.Authentication
{
	public class Credentials
	{
		public Credentials(string userName, string password) { }
	}
}
