using System.ComponentModel;

namespace Talletra
{
	/// <summary>
	/// Strongly typed observer interface. See IBasicObserver if you want to have only one type of observer.
	/// </summary>
	public interface IObserver<TObservedValue>
	{
        /// <summary>
        /// Receives the source observable and its new value together on each change.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        void ProcessObservedValueChange(IObservable<TObservedValue> observable, TObservedValue newValue);
	}
}
