namespace Talletra
{
	/// <summary>
	/// An object which has to operate on the OnApplicationPause method will be able to pass itself to the main 
	/// monobehaviour, throught this interface.
	/// </summary>
	public interface IOnApplicationPauseConsumer : IMonoBehaviourEventConsumer
	{
		/// <summary>
		/// pauseStatus is true when the application pauses, false when it resumes.
		/// </summary>
		void OnApplicationPause(bool pauseStatus);
	}
}
