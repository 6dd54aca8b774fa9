/*
 * Registry through which plain objects receive Unity lifecycle callbacks: start, fixed update,
 * update, application pause, application quit and GUI. Each callback type has its own subscribe
 * and unsubscribe pair, plus a base-type pair that accepts any consumer.
 */
namespace Talletra
{
	/// <summary>
    /// This interface is mainly there to isolate MonoBehaviourEventDispatcher class to be more easily testable.
	/// </summary>
	public interface IMonoBehaviourEventDispatcher
	{
		/// <summary>
		/// Takes the common consumer base type, unlike the specific methods below.
		/// </summary>
		void AutoSubscribe(IMonoBehaviourEventConsumer consumer);
		void UnSubscribe(IMonoBehaviourEventConsumer consumer);

		void SubscribeStart(IStartConsumer consumer);
		/// <summary>
		/// The insertAtFirstPosition flag defaults to false here and for update, pause and quit.
		/// </summary>
		void SubscribeFixedUpdate(IFixedUpdateConsumer consumer, bool insertAtFirstPosition = false);
		void SubscribeUpdate(IUpdateConsumer consumer, bool insertAtFirstPosition = false);
		void SubscribeOnApplicationPause(IOnApplicationPauseConsumer consumer, bool insertAtFirstPosition = false);
		void SubscribeOnApplicationQuit(IOnApplicationQuitConsumer consumer, bool insertAtFirstPosition = false);
		/// <summary>
		/// Start and OnGUI subscriptions take no insertion position.
		/// </summary>
		void SubscribeOnGUI(IOnGUIConsumer consumer);

		void UnSubscribeStart(IStartConsumer consumer);
		/// <summary>
		/// Unlike the other unsubscribe methods, this one also takes insertAtFirstPosition.
		/// </summary>
		void UnSubscribeFixedUpdate(IFixedUpdateConsumer consumer, bool insertAtFirstPosition = false);
		void UnSubscribeUpdate(IUpdateConsumer consumer);
		void UnSubscribeOnGUI(IOnGUIConsumer consumer);
		void UnSubscribeOnApplicationPause(IOnApplicationPauseConsumer consumer);
		void UnSubscribeOnApplicationQuit(IOnApplicationQuitConsumer consumer);
	}
}
