/*
 * Named event that observers join or leave through IEvent; Trigger hands this event to each
 * current observer, enumerated through ListEnumerationManager.
 */
using System;
using System.Collections.Generic;

namespace Talletra.Flows
{
    public class SimpleEvent : FluentClass, IEvent
    {
        private string _name;

        public SimpleEvent(string name)
        {
            _name = name;
        }

        private ListEnumerationManager<IEventObserver> _observersEnumManager=new ListEnumerationManager<IEventObserver>();


        void IEvent.Subscribe(IEventObserver observer)
        {
            _observersEnumManager.Add(observer);
        }

        void IEvent.UnSubscribe(IEventObserver observer)
        {
            _observersEnumManager.Remove(observer);
        }

        string INamedObject.GetName()
        {
            return _name;
        }

        /// <summary>
        /// Nothing records that the event fired, so each call notifies the observers again, and
        /// with none subscribed it does nothing.
        /// </summary>
        public void Trigger()
        {
            _observersEnumManager.Foreach(observer => observer.ProcessEvent(this));
        }
    }
}
