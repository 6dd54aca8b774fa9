// Stand-in for BestHTTP's BestHTTP.SocketIO namespace: imported by the game, nothing in it is used.
namespace BestHTTP.SocketIO
{
	internal class SocketManager
	{
	}
}
