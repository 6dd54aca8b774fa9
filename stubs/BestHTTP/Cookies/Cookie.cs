// Stand-in for BestHTTP's BestHTTP.Cookies namespace: imported by the game, nothing in it is used.
namespace BestHTTP.Cookies
{
	internal class Cookie
	{
	}
}
