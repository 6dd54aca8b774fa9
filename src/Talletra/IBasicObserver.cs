/*
 * Notified of an observable change without being given the new value.
 */
namespace Talletra
{
	public interface IBasicObserver
	{
		void ProcessObservableChange();
	}
}
