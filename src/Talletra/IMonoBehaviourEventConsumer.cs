namespace Talletra
{
	/// <summary>
	/// Marker for objects the MonoBehaviourEventDispatcher can feed with Unity events; see the I*Consumer interfaces.
	/// </summary>
	public interface IMonoBehaviourEventConsumer
	{
	}
}
