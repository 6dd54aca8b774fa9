/*
 * A player known only by reference; results lookups compare Player instances, not names.
 */
namespace GolfMini.Model
{
	public class Player
	{
		public Player ()
		{
		}

		public string Name {get;set;}
	}

}
