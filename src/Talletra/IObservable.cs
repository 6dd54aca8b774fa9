using System.ComponentModel;

namespace Talletra
{
	/// <summary>
	/// Typed observable that is also a named base observable and hands out its typed manager.
	/// </summary>
	public interface IObservable<TObservableValue> : INamedObject, IBaseObservable
	{
        [EditorBrowsable(EditorBrowsableState.Never)]
        IObservableManager<TObservableValue> GetObservableManager();
	}
}
