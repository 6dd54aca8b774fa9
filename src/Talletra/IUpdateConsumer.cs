namespace Talletra
{
	/// <summary>
	/// An object which has to operate on the Update method will be able to pass itself to the main monobehaviour,
    /// throught this interface.
	/// </summary>
	public interface IUpdateConsumer : IMonoBehaviourEventConsumer
	{
		/// <summary>
		/// Called once per rendered frame through the dispatcher.
		/// </summary>
		void Update();
	}
}
