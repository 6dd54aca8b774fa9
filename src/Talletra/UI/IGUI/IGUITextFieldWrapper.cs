/*
 * Makes an iGUI text field two-way. Values reaching Text are written into the field, and the
 * field's change callback passes each edit back through ControlFieldHasBeenUpdated to Text's
 * observers.
 */
using Talletra.Extend;
using iGUI;

namespace Talletra.UI.IGUI
{
    public class IGUITextFieldWrapper :
        FluentClass
    {
        private UITextProperty _textProperty;
        private iGUITextfield _textField;
        public IGUITextFieldWrapper(iGUITextfield textField)
        {
            _textField = textField;

            _textProperty = new UITextProperty(x =>
                {
                    _textField.value = x;
                });

            // Assigning replaces any callback already set on the field.
            _textField.valueChangeCallback = textField_ValueChange;
        }

        private void textField_ValueChange(iGUIElement caller)
        {
            _textProperty.ControlFieldHasBeenUpdated(_textField.value);
        }

        public IUITextProperty Text
        {
            get { return _textProperty; }
        }
    }

    public static class IGUITextFieldWrapperExtensions
    {
        public static IGUITextFieldWrapper Wrap(this iGUITextfield textField)
        {
            return new IGUITextFieldWrapper(textField);
        }
    }
}
