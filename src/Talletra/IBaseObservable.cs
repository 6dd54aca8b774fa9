/*
 * Named observable that exposes an untyped manager for subscriptions and the current value.
 */
using System.ComponentModel;

namespace Talletra
{
	public interface IBaseObservable : INamedObject
	{
        [EditorBrowsable(EditorBrowsableState.Never)]
        IBaseObservableManager GetBaseObservableManager();
	}
}
