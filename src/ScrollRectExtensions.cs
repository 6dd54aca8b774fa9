/*
 * Extension that measures a ScrollRect's view and content heights and returns 0.
 */
using UnityEngine;
using UnityEngine.UI;

public static class ScrollRectExtensions
{
    public static float GetHiddenHeightAbove(this ScrollRect scrollRect)
    {
        RectTransform viewCanvas = (RectTransform)scrollRect.transform;
        RectTransform contentCanvas = scrollRect.content;

        float viewHeight = viewCanvas.rect.height;
        float contentHeight = contentCanvas.rect.height;

        // Positive when the content is taller: 500 of content in a 300 view gives 200.
        float contentOverhang = contentHeight - viewHeight;

        return 0;
    }
}
