/*
 * Width counterpart of FillRemainingHeight: on each update it sizes an iGUI element to reach its
 * container's right edge, minus witdhAtEnd.
 */
namespace Talletra.UI.IGUI {

    using Talletra.Flows;

    public class FillRemainingWidth : IMonoBehaviourEventConsumer, IUpdateConsumer {
        private iGUI.iGUIElement _element;
        private float _witdhAtEnd;
        private float _prevCalculatedWidth;

        public FillRemainingWidth(iGUI.iGUIElement element, float witdhAtEnd) {
            TalletraContainer.GetScriptInstance<MonoBehaviourEventDispatcher>().AutoSubscribe(this);
            this._element = element;
            this._witdhAtEnd = witdhAtEnd;
        }

        void IUpdateConsumer.Update() {
            var container = _element.containerRect;

            // For example, a container at x 50 with width 800, an element at x 150 and witdhAtEnd
            // 10 give 800 - 100 - 10 = 690.
            float newWidth = container.width - (_element.rect.x - container.x) - _witdhAtEnd;

            if (newWidth != _prevCalculatedWidth) {
                _element.setWidth(newWidth);
            }

            _prevCalculatedWidth = newWidth;
        }
    }

    public static class FillRemainingWidthExtensions {
        public static T FillRemainingWidth<T>(this T element, float witdhAtEnd = 0) where T : iGUI.iGUIElement {
            // The helper object is created only for its subscription, and the element itself is
            // returned so calls can be chained.
            new FillRemainingWidth(element, witdhAtEnd);
            return element;
        }
    }
}
