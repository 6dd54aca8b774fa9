// Stand-in for Unity's immediate-mode GUI data types (UnityEngine.GUIContent, GUIStyle,
// GUIStyleState, GUISkin, RectOffset, TextClipping), which the iGUI stand-in holds. Nothing is
// drawn; GUIStyle measures text with a plain fixed-width metric.
using System;

namespace UnityEngine
{
    public enum TextClipping { Clip = 1 }

    public class GUIContent
    {
        public string text;

        public GUIContent(string text) { this.text = text; }
    }

    public class RectOffset
    {
        public int left;
        public int right;
        public int bottom;
    }

    public class GUIStyleState
    {
        public Color textColor = Color.white;
        public Texture2D background;
    }

    public class GUIStyle
    {
        private const int _defaultFontSize = 13;

        public GUIStyleState normal = new GUIStyleState();
        public RectOffset padding = new RectOffset();
        public bool wordWrap;
        public TextClipping clipping;
        /// <summary>0 means the default size.</summary>
        public int fontSize;

        private float charWidth { get { return (fontSize > 0 ? fontSize : _defaultFontSize) * 0.5f; } }
        private float lineHeight { get { return (fontSize > 0 ? fontSize : _defaultFontSize) * 1.2f; } }

        /// <summary>Width of the longest line and height of all lines, padding included.</summary>
        public Vector2 CalcSize(GUIContent content)
        {
            var lines = linesOf(content);
            int longest = 0;
            foreach (var line in lines) longest = Math.Max(longest, line.Length);
            return new Vector2(longest * charWidth + padding.left + padding.right, lines.Length * lineHeight + padding.bottom);
        }

        /// <summary>Height of the text laid out in the given width (wrapped when wordWrap is set).</summary>
        public float CalcHeight(GUIContent content, float width)
        {
            float available = width - padding.left - padding.right;
            int count = 0;
            foreach (var line in linesOf(content))
            {
                float lineWidth = line.Length * charWidth;
                count += wordWrap && available > 0 ? Math.Max(1, (int)Math.Ceiling(lineWidth / available)) : 1;
            }
            return count * lineHeight + padding.bottom;
        }

        private static string[] linesOf(GUIContent content)
        {
            return (content != null && content.text != null ? content.text : "").Split('\n');
        }
    }

    public class GUISkin
    {
        public GUIStyle verticalScrollbarThumb = new GUIStyle();
        public GUIStyle horizontalScrollbarThumb = new GUIStyle();
    }
}
