/*
 * Keeps an iGUI element stretched to the bottom of its container, leaving heightAtEnd free, by
 * recomputing its height on every update from the dispatcher it subscribes to in the constructor.
 */
namespace Talletra.UI.IGUI {

    using Talletra.Flows;
    using UnityEngine;

    public class FillRemainingHeight : IMonoBehaviourEventConsumer, IUpdateConsumer {
        private iGUI.iGUIElement _element;
        private float _prevCalculatedHeight;
        private float _heightAtEnd;

        public FillRemainingHeight(iGUI.iGUIElement element, float heightAtEnd) {
            TalletraContainer.GetScriptInstance<MonoBehaviourEventDispatcher>().AutoSubscribe(this);
            this._element = element;
            this._heightAtEnd = heightAtEnd;
        }

        void IUpdateConsumer.Update() {
            var container = _element.containerRect;
            // For example, a container at y 0 with height 600, an element at y 100 and heightAtEnd
            // 20 give 600 - 100 - 20 = 480.
            float newHeight = container.height - (_element.rect.y - container.y) - _heightAtEnd;

            // setHeight is called only when the result differs from the last computed one, and
            // that stored value starts at 0.
            if (newHeight != _prevCalculatedHeight) {
                _element.setHeight(newHeight);
            }

            _prevCalculatedHeight = newHeight;
        }
    }

    public static class FillRemainingHeightExtensions {
        public static T FillRemainingHeight<T>(this T element, float heightAtEnd = 0) where T : iGUI.iGUIElement {
            new FillRemainingHeight(element, heightAtEnd);
            return element;
        }
    }
}
