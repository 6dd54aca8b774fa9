/*
 * Base for events tied to a flow step: each instance registers itself with the expector passed to
 * its constructor, then answers subject and context queries by delegating to that expector.
 * Observers subscribe and unsubscribe through IEvent, and a subclass calls fireEvent to pass this
 * event to every observer in the list. Subclasses supply only the name.
 */
using System;
using System.Collections.Generic;

namespace Talletra.Flows.Extend
{
    public abstract class BaseEventInFlow<TContext, TSubject> : IExposeContext<TContext>, IExposeSubject<TSubject>, IEvent,Talletra.Extend.IFluentInterface,ISubjectEventInFlow<TContext,TSubject> 
        where TContext : IFlowBaseKeyword 
        where TSubject : IFlowSubject
    {
        private IExpectEventBase<TContext, TSubject> _eventExpector;

        #region INamedObject

        public abstract string GetName();

        #endregion

        ListEnumerationManager<IEventObserver> _eventObservers = new ListEnumerationManager<IEventObserver>();

        protected BaseEventInFlow(IExpectEventBase<TContext, TSubject> eventExpector)
        {
            _eventExpector = eventExpector;
            // Registration happens in the base constructor, before any subclass constructor body
            // runs, so AddEvent receives a partly built object.
            _eventExpector.AddEvent(this);
        }

        #region Implementation of IExposeSubject<TSubject>

        TSubject IExposeSubject<TSubject>.GetSubject()
        {
            return _eventExpector.GetSubject();
        }

        #endregion



        #region Implementation of IExposeContext<out TContext>

        TContext IExposeContext<TContext>.GetContext()
        {
            return _eventExpector.GetContext();
        }

        #endregion

        #region Implementation of IEvent

        void IEvent.Subscribe(IEventObserver observer)
        {
            _eventObservers.Add(observer);
        }

        void IEvent.UnSubscribe(IEventObserver observer)
        {
            _eventObservers.Remove(observer);
        }

        protected void fireEvent()
        {
            _eventObservers.Foreach(eventObserver => eventObserver.ProcessEvent(this));
        }

        #endregion
    }
}
