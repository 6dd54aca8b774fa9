namespace Talletra
{
	/// <summary>
	/// An object which has to operate on the OnApplicationQuit method will be able to pass itself to the main 
    /// monobehaviour, throught this interface.
	/// </summary>
	public interface IOnApplicationQuitConsumer : IMonoBehaviourEventConsumer
	{
		/// <summary>
		/// Unity calls this once as the application shuts down.
		/// </summary>
		void OnApplicationQuit();
	}
}
