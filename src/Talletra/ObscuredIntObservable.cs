/*
 * A named observable integer whose value lives as an ObscuredInt inside an ObservableManager.
 * Every write, including those from operators and from observing another ObscuredInt source, goes
 * through the manager's UpdateValue. Comparisons, Equals, hashing and ToString all read the
 * current value, and the implicit conversion lets an instance stand in for an int.
 */
using System;
using Talletra.Extend;
using CodeStage.AntiCheat.ObscuredTypes;

namespace Talletra
{
    public class ObscuredIntObservable : IEquatable<ObscuredInt>, INamedObject, IBaseObservable, IBidirectionalObservable<ObscuredInt>, IObservable<ObscuredInt>, IObserver<ObscuredInt>
    {
        /// <summary>
        /// The only holder of the value. It is built with this instance as its owner.
        /// </summary>
        private ObservableManager<ObscuredInt> _observableManager;
        private String _name;

        public ObscuredIntObservable(String name): this(0, name) {}

        public ObscuredIntObservable(Int32 initialValue, String name)
        {
            _observableManager = new ObservableManager<ObscuredInt>(this);
            _observableManager.UpdateValue(initialValue);
            _name = name;
        }

        IObservableManager<ObscuredInt> IObservable<ObscuredInt>.GetObservableManager()
        {
            return _observableManager;
        }

        IBaseObservableManager IBaseObservable.GetBaseObservableManager()
        {
            return _observableManager;
        }

        bool IEquatable<ObscuredInt>.Equals(ObscuredInt other)
        {
            return other == this.GetObservableManager().GetValue();
        }

        /// <summary>
        /// Runs when an observed source changes. It mirrors the new value by the same path SetValue
        /// uses.
        /// </summary>
        void IObserver<ObscuredInt>.ProcessObservedValueChange(IObservable<ObscuredInt> observable, ObscuredInt newValue)
        {
            _observableManager.UpdateValue(newValue);
        }

        string INamedObject.GetName()
        {
            return _name;
        }

        public void SetValue(Int32 value)
        {
            _observableManager.UpdateValue(value);
        }

        public override bool Equals(Object obj)
        {
            // Equal only to a boxed Int32 with the same value. Another ObscuredIntObservable or a
            // boxed ObscuredInt compares unequal.
            return obj is Int32 && this.GetObservableManager().GetValue() == (Int32) obj;
        }

        /// <summary>
        /// The hash follows the current value, so an instance in a hash set or dictionary is found
        /// only while its value is unchanged.
        /// </summary>
        public override Int32 GetHashCode()
        {
            return this.GetObservableManager().GetValue().GetHashCode();
        }

        public override String ToString()
        {
            return this.GetObservableManager().GetValue().ToString();
        }

        /// <summary>
        /// Only int right-hand operands are declared. Comparing two instances converts the right
        /// one to int through the implicit operator.
        /// </summary>
        public static Boolean operator ==(ObscuredIntObservable first, Int32 second)
        {
            return first.GetObservableManager().GetValue() == second;
        }

        public static Boolean operator !=(ObscuredIntObservable first, Int32 second)
        {
            return first.GetObservableManager().GetValue() != second;
        }

        public static Boolean operator >(ObscuredIntObservable first, Int32 second)
        {
            return first.GetObservableManager().GetValue() > second;
        }

        public static Boolean operator <(ObscuredIntObservable first, Int32 second)
        {
            return first.GetObservableManager().GetValue() < second;
        }

        public static Boolean operator >=(ObscuredIntObservable first, Int32 second)
        {
            return first.GetObservableManager().GetValue() >= second;
        }

        public static Boolean operator <=(ObscuredIntObservable first, Int32 second)
        {
            return first.GetObservableManager().GetValue() <= second;
        }

        /// <summary>
        /// Arithmetic operators change the left operand in place and return the same instance. So c
        /// = a + 1 also raises a by one, and c and a are the same object.
        /// </summary>
        public static ObscuredIntObservable operator +(ObscuredIntObservable first, Int32 second)
        {
            first._observableManager.UpdateValue(first.GetObservableManager().GetValue() + second);
            return first;
        }

        /// <summary>
        /// Both ++ and -- mutate and return the same object, so the prefix and postfix forms yield
        /// the same updated instance.
        /// </summary>
        public static ObscuredIntObservable operator ++(ObscuredIntObservable first)
        {
            first._observableManager.UpdateValue(first.GetObservableManager().GetValue() + 1);
            return first;
        }

        public static ObscuredIntObservable operator --(ObscuredIntObservable first)
        {
            first._observableManager.UpdateValue(first.GetObservableManager().GetValue() - 1);
            return first;
        }

        public static ObscuredIntObservable operator -(ObscuredIntObservable first, Int32 second)
        {
            first._observableManager.UpdateValue(first.GetObservableManager().GetValue() - second);
            return first;
        }

        public static ObscuredIntObservable operator *(ObscuredIntObservable first, Int32 second)
        {
            first._observableManager.UpdateValue(first.GetObservableManager().GetValue() * second);
            return first;
        }

        public static ObscuredIntObservable operator /(ObscuredIntObservable first, Int32 second)
        {
            // Integer division: a value of 7 divided by 2 becomes 3.
            first._observableManager.UpdateValue(first.GetObservableManager().GetValue() / second);
            return first;
        }

        public static ObscuredIntObservable operator %(ObscuredIntObservable first, Int32 second)
        {
            first._observableManager.UpdateValue(first.GetObservableManager().GetValue() % second);
            return first;
        }

        /// <summary>
        /// Reads the current value, so an instance can be used wherever an int is expected.
        /// </summary>
        public static implicit operator Int32(ObscuredIntObservable observable)
        {
            return observable.GetObservableManager().GetValue();
        }
    }
}
