// Stand-in for BestHTTP's BestHTTP.Authentication.Credentials: user name and password for HTTP Basic auth.
namespace BestHTTP.Authentication
{
	public class Credentials
	{
		public string UserName { get; private set; }
		public string Password { get; private set; }

		public Credentials(string userName, string password)
		{
			UserName = userName;
			Password = password;
		}
	}
}
