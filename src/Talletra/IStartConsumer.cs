namespace Talletra
{
	/// <summary>
	/// An object which has to operate on the Start method will be able to pass itself to the main monobehaviour,
    /// throught this interface.
	/// </summary>
	public interface IStartConsumer : IMonoBehaviourEventConsumer
	{
		/// <summary>
		/// Unity calls Start once, before the first Update.
		/// </summary>
		void Start();
	}
}
