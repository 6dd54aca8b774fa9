namespace Talletra
{
	/// <summary>
	/// An object which has to operate on the FixedUpdate method will be able to pass itself to the main monobehaviour,
	/// throught this interface.
	/// </summary>
	public interface IFixedUpdateConsumer : IMonoBehaviourEventConsumer
	{
		/// <summary>
		/// Unity calls FixedUpdate at the physics step rate, not the frame rate.
		/// </summary>
		void FixedUpdate();
	}
}
