namespace Talletra
{
	/// <summary>
	/// An object which has to operate on the OnGUI method will be able to pass itself to the main monobehaviour,
    /// throught this interface.
	/// </summary>
	public interface IOnGUIConsumer : IMonoBehaviourEventConsumer
	{
		/// <summary>
		/// Unity may call OnGUI several times per frame, once per GUI event.
		/// </summary>
		void OnGUI();
	}
}
