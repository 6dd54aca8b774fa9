/*
 * An event that fires whenever a flow variable reports any change. The constructor adds the event
 * to the event expector and subscribes it as a basic observer of the variable's base observable
 * manager. Each change notification is then relayed as ProcessEvent(this) to every event observer
 * subscribed through IEvent.Subscribe.
 */
using Talletra.Extend;

namespace Talletra.Flows {

	public class VariableChangeEvent<TContext, TVariable> : IExposeSubject<TVariable>, IExposeContext<TContext>, IEvent
		, IFluentInterface, INamedObject, IBasicObserver, ISubjectEventInFlow<TContext, TVariable>
		, ISubjectKeywordAttributeInFlow<TContext, TVariable> where TContext : IFlowBaseKeyword where TVariable : IFlowSubject, IBaseObservable {
			private IExpectEventFor<TContext, TVariable> _eventExpector;
			private TVariable _subject;
			private ListEnumerationManager<IEventObserver> _observers = new ListEnumerationManager<IEventObserver>();

			public VariableChangeEvent(IExpectEventFor<TContext, TVariable> eventExpector) {
				this._subject = eventExpector.GetSubject();
				eventExpector.AddEvent(this);
				this._subject.GetBaseObservableManager().Subscribe(this);
				this._eventExpector = eventExpector;
			}

			void IEvent.Subscribe(IEventObserver observer) {
				_observers.Add(observer);
			}

			void IEvent.UnSubscribe(IEventObserver observer) {
				_observers.Remove(observer);
			}

			string INamedObject.GetName() {
				return string.Format( "{0} changes", _subject.GetName());
			}

			TContext IExposeContext<TContext>.GetContext() {
				// Context and subject are read from the expector on each call rather than copied
				// at construction.
				return this._eventExpector.GetContext();
			}

			void IBasicObserver.ProcessObservableChange() {
				// Observers receive only this event object, not the variable's new value.
				this._observers.Foreach((observer) => { observer.ProcessEvent(this); });
			}

			TVariable IExposeSubject<TVariable>.GetSubject() {
				return this._eventExpector.GetSubject();
			}
		}

	public static class VariableChangesEventExtension {
		public static ISubjectEventInFlow<TContext, TVariable> Changes<TContext, TVariable>(
			 this IExpectEventFor<TContext, TVariable> eventExpector)
			 where TContext : IFlowBaseKeyword where TVariable : IFlowSubject, IBaseObservable {
				 return new VariableChangeEvent<TContext, TVariable>(eventExpector);
		}
	}
}
