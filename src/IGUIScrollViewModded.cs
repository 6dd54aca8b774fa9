/*
 * Draws a scroll view whose scrollbar thumbs can be white. When that is on, the thumb backgrounds
 * of the shared iGUI skin are swapped in just before this view draws and put back right after, so
 * other views keep the original look.
 */
using iGUI;
using UnityEngine;


public class IGUIScrollViewModded : iGUIScrollView {
	
	Texture2D _whiteVThumbTexture;
	Texture2D _whiteHThumbTexture;
	Texture2D _originalVThumbTexture;
	Texture2D _originalHThumbTexture;

	public bool WhiteScrollBarThumbs {get; set;} 

    /// <summary>
    /// Captures the skin's current thumbs once, at init, as the values that afterDraw restores.
    /// </summary>
    protected override void afterInit ()
    {
    	base.afterInit ();
        _originalVThumbTexture = iGUIRoot.skin.verticalScrollbarThumb.normal.background;
        _originalHThumbTexture = iGUIRoot.skin.horizontalScrollbarThumb.normal.background;
        _whiteVThumbTexture = (Texture2D)Resources.Load("scrollVThumb-white");
        _whiteHThumbTexture = (Texture2D)Resources.Load("scrollHThumb-white");
    }

	protected override void beforeDraw ()
	{
		base.beforeDraw ();
		if(WhiteScrollBarThumbs)
		{
	        iGUIRoot.skin.verticalScrollbarThumb.normal.background = _whiteVThumbTexture;
	        iGUIRoot.skin.horizontalScrollbarThumb.normal.background = _whiteHThumbTexture;
		}
    }

	/// <summary>
	/// Must use the same condition as beforeDraw so the shared skin is restored before the next
	/// control draws.
	/// </summary>
	protected override void afterDraw ()
	{
		base.afterDraw ();
		if(WhiteScrollBarThumbs)
		{
	        iGUIRoot.skin.verticalScrollbarThumb.normal.background = _originalVThumbTexture;
	        iGUIRoot.skin.horizontalScrollbarThumb.normal.background = _originalHThumbTexture;
		}
    }
}
