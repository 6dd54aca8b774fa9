/*
 * Untyped side of an observable: basic subscription, whether a value exists, and the value as an
 * object.
 */
namespace Talletra
{
	public interface IBaseObservableManager
	{
		void Subscribe(IBasicObserver observer);

        bool HasValue();
        object GetObjectValue();
	}
}
