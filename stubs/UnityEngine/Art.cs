// Stand-in for Unity's art asset types (UnityEngine.Texture, Texture2D, Sprite, Font): blank
// placeholders that only carry a name (and a texture's size).
namespace UnityEngine
{
    public class Texture : Object
    {
    }

    public class Texture2D : Texture
    {
        private int _width;
        private int _height;
        private byte[] _imageData;

        private Texture2D() { }

        public Texture2D(int width, int height)
        {
            _width = width;
            _height = height;
        }

        /// <summary>Keeps the encoded bytes; nothing is decoded.</summary>
        public bool LoadImage(byte[] data)
        {
            _imageData = data;
            return data != null && data.Length > 0;
        }
    }

    public class Sprite : Object
    {
    }

    public class Font : Object
    {
    }
}
