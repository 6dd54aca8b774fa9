/*
 * Connects text-showing controls to observable values. UITextProperty sits between a control and a
 * string source: values it observes are written to the control through the action it was built
 * with, and values the control reports are published through its own manager. BindTo wires a
 * source to a property, and back again when the source is bidirectional. StringObservableConverter
 * subscribes to a source of any type and republishes each value as formatted text, so a number can
 * be bound to a text control.
 */
using System;
using Talletra.Extend;

namespace Talletra.UI
{
    public static class IUITextPropertyExtensions
    {
        /// <summary>
        /// The source's manager gets the property as an observer, so source changes reach the
        /// control. Only a bidirectional source also observes the property, so edits made in the
        /// control flow back to it.
        /// </summary>
        public static void BindTo(this IUITextProperty textProperty,
                                  IObservable<string> observable)
        {
            observable.GetObservableManager().Subscribe(textProperty);

            if (observable is IBidirectionalObservable<string>)
            {
                textProperty.GetObservableManager().Subscribe((IBidirectionalObservable<string>)observable);
            }
        }
    }

    /* Converts another type of observable into a string observable for display purposes.
     * Can be used for things like scores and timers - things where it's the display value that the other control's are
     * actually interested in, and the data is never interesting outside of the control which displays it.*/

    public class StringObservableConverter<TObserved> :
        IObservable<string>,
        IObserver<TObserved>
    {
        private ObservableManager<string> _outputTextObservableManager;

        private string _singularStringFormat;
        private string _pluralStringFormat;
        private string _currentText;
        private IObservable<TObserved> _observable;

        public StringObservableConverter(IObservable<TObserved> observable,
                                         string singularStringFormat,
                                         string pluralStringFormat)
        {
            _observable = observable;
            _singularStringFormat = singularStringFormat;
            _pluralStringFormat = pluralStringFormat;

            _outputTextObservableManager = new ObservableManager<string>(this);

            // The converter subscribes to the source here, in the constructor; every change the
            // source reports afterwards is converted.
            _observable.GetObservableManager().Subscribe(this);
        }

        IObservableManager<string> IObservable<string>.GetObservableManager()
        {
            return _outputTextObservableManager;
        }

        IBaseObservableManager IBaseObservable.GetBaseObservableManager()
        {
            return _outputTextObservableManager;
        }

        void IObserver<TObserved>.ProcessObservedValueChange(IObservable<TObserved> observable,
                                                             TObserved newValue)
        {
            // Without a singular format the plain ToString text (empty for a null) is published,
            // and the plural format is ignored.
            _currentText = newValue == null ? "" : newValue.ToString();

            if (_singularStringFormat != null)
            {
                bool isForSingularNumber = true;
                // Plural is chosen for any numeric value other than exactly 1. With "{0} point"
                // and "{0} points", 1 gives "1 point", 0 gives "0 points" and 2.5 gives "2.5
                // points".
                if (_pluralStringFormat != null)
                {
                    try
                    {
                        double newNumValue = Convert.ToDouble(newValue);
                        if (newNumValue != 1)
                        {
                            isForSingularNumber = false;
                        }
                    }
                    catch (Exception)
                    {
                        // Any conversion failure, such as a non-numeric string, is raised as
                        // this exception and the original one is lost (a null converts to 0).
                        throw new Exception("A string field was bound with a plural format, to an observable which isn't a number type");
                    }
                }

                // {0} receives the text, not the value, so a numeric specifier such as {0:N2} has
                // no effect.
                _currentText = string.Format(isForSingularNumber ? _singularStringFormat : _pluralStringFormat,
                                             _currentText);
            }

            _outputTextObservableManager.UpdateValue(_currentText);
        }

        /// <summary>
        /// The name combines the singular format with the source's own name.
        /// </summary>
        string INamedObject.GetName()
        {
            return string.Format("string observable converter for \"{0}\" based on {1}",
                                _singularStringFormat,
                                _observable.GetName());
        }
    }

    public class UITextProperty :
        IUITextProperty,
        IObserver<string>
    {
        private ObservableManager<string> _observableManager;
        private Action<string> _controlFieldUpdateAction;

        public UITextProperty(Action<string> controlFieldUpdateAction)
        {
            _observableManager = new ObservableManager<string>(this);
            _controlFieldUpdateAction = controlFieldUpdateAction;
        }

        IObservableManager<string> IObservable<string>.GetObservableManager()
        {
            return _observableManager;
        }

        IBaseObservableManager IBaseObservable.GetBaseObservableManager()
        {
            return _observableManager;
        }

        void IObserver<string>.ProcessObservedValueChange(IObservable<string> observable,
                                                          string newValue)
        {
            // Each value from an observed source goes straight into the control through the stored
            // action.
            _controlFieldUpdateAction(newValue);
        }

        string INamedObject.GetName()
        {
            return typeof(UITextProperty).Name;
        }

        /// <summary>
        /// Called by a wrapper when the user edits its control. Publishing through the manager
        /// sends the edit to whatever observes this property, such as a source bound with BindTo.
        /// </summary>
        public void ControlFieldHasBeenUpdated(string fieldValue)
        {
            _observableManager.UpdateValue(fieldValue);
        }

        /// <summary>
        /// Answers with the runtime type of the object, through object.GetType.
        /// </summary>
        Type IFluentInterface.GetType()
        {
            return base.GetType();
        }
    }
}
