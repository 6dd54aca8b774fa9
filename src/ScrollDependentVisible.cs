/*
 * Each frame enables or disables the Image on this object from the linked ScrollRect's state. The
 * image is hidden whenever the content fits inside the view; otherwise it is hidden near whichever
 * ends the flags select, using the vertical axis if enabled, else the horizontal one.
 */
using UnityEngine;
using UnityEngine.UI;

public class ScrollDependentVisible : MonoBehaviour
{
    public ScrollRect ScrollRect;
    public bool HiddenOnScrollMin;
    public bool HiddenOnScrollMax;

    private Graphic _control;

    private void Awake()
    {
        _control = GetComponent<Image>();
    }

    private void Update()
    {
        // Stays -2 when neither axis is enabled; both sizes then stay 0, so the fit test hides the
        // image.
        float normalized = -2;
        float viewSize = 0;
        float contentSize = 0;
        if (ScrollRect.vertical)
        {
            viewSize = ((RectTransform)ScrollRect.transform).rect.height;
            contentSize = ScrollRect.content.rect.height;
            normalized = ScrollRect.normalizedPosition.y;
        }
        else if (ScrollRect.horizontal)
        {
            viewSize = ((RectTransform)ScrollRect.transform).rect.width;
            contentSize = ScrollRect.content.rect.width;
            normalized = ScrollRect.normalizedPosition.x;
        }

        bool isEnabled = _control.enabled;
        bool shouldBeEnabled = isEnabled;

        // With content overflowing and neither flag set, the image keeps whatever state it already
        // has.
        if (contentSize > viewSize)
        {
            if (HiddenOnScrollMin)
            {
                shouldBeEnabled = normalized > 0.01;
            }
            if (HiddenOnScrollMax)
            {
                // This runs after the min test and overwrites it, so with both flags set only the
                // max end decides: at 0.005 the image still shows.
                shouldBeEnabled = normalized < 0.99;
            }
        }
        else
        {
            shouldBeEnabled = false;
        }

        if (isEnabled != shouldBeEnabled)
        {
            _control.enabled = shouldBeEnabled;
        }
    }
}
