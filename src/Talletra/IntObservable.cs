/*
 * Wraps an int as a named observable that notifies subscribers when its value changes and that can
 * be compared and combined with plain ints. The arithmetic operators write their result back into
 * the same instance and return that instance, so they act like compound assignment and notify
 * observers. The class can also follow another int observable by subscribing to it and copying
 * each value it receives.
 */
using System;
using Talletra.PubSub;
using Talletra.Extend;
using UnityEngine;


namespace Talletra
{
    public class IntObservable : IObservable<int>, IEquatable<int>, IObserver<int>, IBidirectionalObservable<int>
    {
        private ObservableManager<int> _observableManager;
        private string _name;

        /// <summary>
        /// Starting at 0 means the observable has a value from the outset, so new subscribers are
        /// called at once.
        /// </summary>
        public IntObservable(string name) : this(0, name) { }

        public IntObservable(int initialValue, string name)
        {
            _observableManager = new ObservableManager<int>(this);
            _observableManager.UpdateValue(initialValue);
            _name = name;
        }

        IObservableManager<int> IObservable<int>.GetObservableManager()
        {
            return _observableManager;
        }

        IBaseObservableManager IBaseObservable.GetBaseObservableManager()
        {
            return _observableManager;
        }

        /// <summary>
        /// Compares against the value held at call time, so the answer changes as the value
        /// changes.
        /// </summary>
        bool IEquatable<int>.Equals(int other)
        {
            return (other == this.GetObservableManager().GetValue());
        }

        void IObserver<int>.ProcessObservedValueChange(IObservable<int> observable, int newValue)
        {
            _observableManager.UpdateValue(newValue);
        }

        string INamedObject.GetName()
        {
            return _name;
        }


        public void SetValue(int value)
        {
            _observableManager.UpdateValue(value);
        }

        /// <summary>
        /// True only for a boxed int equal to the current value. Another IntObservable, even one
        /// holding the same value, compares false.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj is int)
            {
                return ((IEquatable<int>)this).Equals((int)obj);
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// The hash follows the current value, so an instance used as a dictionary or set key can
        /// no longer be found once its value changes.
        /// </summary>
        public override int GetHashCode()
        {
            return this.GetObservableManager().GetValue().GetHashCode();
        }

        public override string ToString()
        {
            return this.GetObservableManager().GetValue().ToString();
        }

        // operators
        public static bool operator ==(IntObservable first, int second)
        {
            // Reads the current value. A null IntObservable on the left throws
            // NullReferenceException.
            return first.GetObservableManager().GetValue() == second;
        }

        public static bool operator !=(IntObservable first, int second)
        {
            return !(first.GetObservableManager().GetValue() == second);
        }

        public static bool operator >(IntObservable first, int second)
        {
            return first.GetObservableManager().GetValue() > second;
        }

        public static bool operator <(IntObservable first, int second)
        {
            return first.GetObservableManager().GetValue() < second;
        }

        public static bool operator >=(IntObservable first, int second)
        {
            return first.GetObservableManager().GetValue() >= second;
        }

        public static bool operator <=(IntObservable first, int second)
        {
            return first.GetObservableManager().GetValue() <= second;
        }

        public static IntObservable operator +(IntObservable first, int second)
        {
            // This changes first itself. After y = x + 5, y and x are the same object, and x's
            // observers see the new value. Adding 0 leaves the value equal, so no notification is
            // sent.
            first._observableManager.UpdateValue(first.GetObservableManager().GetValue() + second);
            return first;
        }

        public static IntObservable operator ++(IntObservable first)
        {
            // Because the same instance is returned, x++ and ++x both leave x incremented and
            // yield the same object.
            first._observableManager.UpdateValue(first.GetObservableManager().GetValue() + 1);
            return first;
        }

        public static IntObservable operator --(IntObservable first)
        {
            first._observableManager.UpdateValue(first.GetObservableManager().GetValue() - 1);
            return first;
        }

        public static IntObservable operator -(IntObservable first, int second)
        {
            first._observableManager.UpdateValue(first.GetObservableManager().GetValue() - second);
            return first;
        }

        public static IntObservable operator *(IntObservable first, int second)
        {
            first._observableManager.UpdateValue(first.GetObservableManager().GetValue() * second);
            return first;
        }

        public static IntObservable operator /(IntObservable first, int second)
        {
            // Integer division truncates toward zero, so 7 / 2 stores 3. Dividing by 0 throws
            // DivideByZeroException before anything is stored.
            first._observableManager.UpdateValue(first.GetObservableManager().GetValue() / second);
            return first;
        }

        public static IntObservable operator %(IntObservable first, int second)
        {
            // The result takes the sign of the dividend, so -7 % 3 stores -1.
            first._observableManager.UpdateValue(first.GetObservableManager().GetValue() % second);
            return first;
        }

        /// <summary>
        /// Lets an IntObservable be used wherever an int is expected, giving a snapshot of the
        /// current value.
        /// </summary>
        public static implicit operator int(IntObservable observable)
        {
            return observable.GetObservableManager().GetValue();
        }
    }
}
