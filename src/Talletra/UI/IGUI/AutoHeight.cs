/*
 * Each frame, through the dispatcher's update, fits an iGUILabel's height to its wrapped text at
 * the label's current width. It then calls an optional callback and refreshes the parent
 * container. The extension method discards the new instance, whose constructor subscribes it, and
 * returns the label for chaining.
 */
using UnityEngine;
using iGUI;
using System;

namespace Talletra.UI.IGUI {
	public class AutoHeight : IMonoBehaviourEventConsumer, IUpdateConsumer {
		private iGUILabel _label;
		private iGUIElement _parentElement;
		private float _widthCompensation;
		private float _heightRatio;
		private float _prevWidth;
		private string _prevText;
		private Action<float> _heightChangedCallback;

		public AutoHeight(iGUILabel label, float widthCompensation, float heightRatio, Action<float> heightChangedCallback) {
			TalletraContainer.GetScriptInstance<MonoBehaviourEventDispatcher>().AutoSubscribe(this);
			_label = label;
			// Null when the parent has no iGUIContainer; the refresh below is then skipped.
			_parentElement = _label.transform.parent.gameObject.GetComponent<iGUIContainer>();
			_widthCompensation = widthCompensation;
			_heightRatio = heightRatio;
			_heightChangedCallback = heightChangedCallback;
		}

		void IUpdateConsumer.Update() {
			string currentText = _label.label.text;
			Rect currentRect = _label.getAbsoluteRect();
			float currentWidth = currentRect.width;
			// E.g. CalcHeight 40 at width plus widthCompensation, with heightRatio 1.5, gives 60.
			float newHeight = _label.style.CalcHeight(_label.label, currentWidth + _widthCompensation) * _heightRatio;
			if (currentWidth != _prevWidth || _label.label.text != _prevText) {
				float difference = Mathf.Abs(newHeight - currentRect.height);

				// Differences of 2 or less are ignored, so a measured 41.5 against a current 40
				// changes nothing.
				if (difference > 2) {
					_label.setHeight(newHeight);
					if (_heightChangedCallback != null) {
						_heightChangedCallback(newHeight);
					}

					if (_parentElement != null) {
						_parentElement.refreshRect();
					}
				}
			}
			// Stored every frame, so a skipped small difference is only rechecked after another
			// width or text change.
			_prevWidth = currentWidth;
			_prevText = _label.label.text;
		}
	}

	public static class AutoHeightExtensions {
		public static iGUILabel AutoHeight(this iGUILabel label, float widthCompensation = 0, float heightRatio = 1, Action<float> heightChangedCallback = null) {
			new AutoHeight(label, widthCompensation, heightRatio, heightChangedCallback);
			return label;
		}
	}
}
