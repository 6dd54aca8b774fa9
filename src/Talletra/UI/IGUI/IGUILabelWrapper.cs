/*
 * Lets an iGUI label be driven by a text observable: each value the wrapper's Text property
 * receives is written into the label's text. Nothing is reported back from the label.
 */
using Talletra.Extend;
using iGUI;

namespace Talletra.UI.IGUI
{
    public class IGUILabelWrapper :
        FluentClass
    {
        private UITextProperty _textProperty;

        public IGUILabelWrapper(iGUILabel label)
        {
            _textProperty = new UITextProperty(x => label.label.text = x);
        }

        public IUITextProperty Text
        {
            get { return _textProperty; }
        }
    }

    public static class IGUILabelWrapperExtensions
    {
        public static IGUILabelWrapper Wrap(this iGUILabel label)
        {
            return new IGUILabelWrapper(label);
        }
    }
}
