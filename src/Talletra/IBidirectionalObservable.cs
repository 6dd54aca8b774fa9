namespace Talletra
{
	/// <summary>
	/// An observable that also accepts writes as an observer of the same type (two-way binding).
	/// </summary>
	public interface IBidirectionalObservable<T> : IObservable<T>, IObserver<T>
	{
	}
}
