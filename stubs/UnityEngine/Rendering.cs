// Stand-ins for Unity's rendering and audio types. Nothing is drawn or played: cameras, lights,
// renderers, materials, textures, canvases and audio sources hold the values the game sets and reads;
// art (textures, sprites, fonts, clips) is a blank placeholder.
using System;

namespace UnityEngine
{
    /// <summary>
    /// Each type stores only what the game writes and reads. A value takes effect only where other
    /// code reads it back.
    /// </summary>
    public enum RenderMode { ScreenSpaceOverlay, ScreenSpaceCamera, WorldSpace }

    public class Camera : Behaviour
    {
        public float fieldOfView { get; set; } = 60f;
        public Rect rect { get; set; } = new Rect(0, 0, 1, 1);
    }

    public class Light : Behaviour { }

    public class Renderer : Component
    {
        private Material[] _materials = { new Material() };
        public bool enabled { get; set; } = true;
        /// <summary>
        /// Unity's material getter gives the renderer its own copy of the material. Here the getter
        /// returns the shared object itself, so changing it affects every renderer holding that
        /// same material.
        /// </summary>
        public Material material { get { return _materials.Length > 0 ? _materials[0] : null; } set { if (_materials.Length == 0) _materials = new Material[1]; _materials[0] = value; } }
        public Material[] materials { get { return (Material[])_materials.Clone(); } set { _materials = value == null ? new Material[0] : (Material[])value.Clone(); } }

        /// <summary>The collider's bounds on the same object, else a point at the object's position.</summary>
        public Bounds bounds
        {
            get { var c = GetComponent<Collider>(); return c != null ? c.bounds : new Bounds(transform.position, Vector3.zero); }
        }
    }

    public class MeshRenderer : Renderer { }

    public class TrailRenderer : Renderer
    {
        public float time { get; set; } = 1f;
    }

    public class MeshFilter : Component
    {
        public Mesh mesh { get; set; } = new Mesh();
    }

    public class Mesh : Object
    {
        public Vector3[] vertices { get; set; } = new Vector3[0];
        public Color32[] colors32 { get; set; } = new Color32[0];
    }

    public class Material : Object
    {
        private readonly System.Collections.Generic.Dictionary<string, object> _properties = new System.Collections.Generic.Dictionary<string, object>();

        public Material() { }
        public Material(Material source)
        {
            name = source.name;
            color = source.color;
            mainTexture = source.mainTexture;
            foreach (var kv in source._properties) _properties[kv.Key] = kv.Value;
        }

        public Color color { get; set; } = Color.white;
        public Texture mainTexture { get; set; }
        /// <summary>
        /// Unity's material.color maps to the main color property. Here SetColor only fills the
        /// property table, so color keeps its old value.
        /// </summary>
        public void SetColor(string propertyName, Color value) { _properties[propertyName] = value; }
        public void SetFloat(string propertyName, float value) { _properties[propertyName] = value; }
        public float GetFloat(string propertyName) { object v; return _properties.TryGetValue(propertyName, out v) && v is float ? (float)v : 0f; }
    }

    public class Texture : Object
    {
        public int width { get; protected set; }
        public int height { get; protected set; }
    }

    public class Texture2D : Texture
    {
        public Texture2D() { }
        public Texture2D(int width, int height) { this.width = width; this.height = height; }

        /// <summary>The image bytes last loaded (kept as given; nothing is decoded but a PNG's size).</summary>
        public byte[] ImageBytes { get; private set; }

        /// <summary>
        /// Any non-empty data returns true, while Unity returns false for bytes it cannot decode.
        /// For a PNG, the big-endian size is read from the IHDR chunk.
        /// </summary>
        public bool LoadImage(byte[] data)
        {
            if (data == null || data.Length == 0) return false;
            ImageBytes = data;
            if (data.Length >= 24 && data[0] == 0x89 && data[1] == (byte)'P' && data[2] == (byte)'N' && data[3] == (byte)'G')
            {
                width = (data[16] << 24) | (data[17] << 16) | (data[18] << 8) | data[19];
                height = (data[20] << 24) | (data[21] << 16) | (data[22] << 8) | data[23];
            }
            return true;
        }
    }

    public class Sprite : Object { }

    public class Font : Object { }

    public class AudioClip : Object { }

    public class AudioSource : Behaviour
    {
        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public bool isPlaying { get; private set; }
        /// <summary>
        /// Unity clears isPlaying when the clip ends. Here isPlaying stays true until Stop, even
        /// with no clip.
        /// </summary>
        public void Play() { isPlaying = true; }
        public void Stop() { isPlaying = false; }
    }

    public class Animator : Behaviour { }

    public class Canvas : Behaviour
    {
        public RenderMode renderMode { get; set; } = RenderMode.ScreenSpaceOverlay;
    }

    public class CanvasGroup : Component
    {
        public float alpha { get; set; } = 1f;
    }

    public class TextMesh : Component
    {
        public string text { get; set; }
    }

    public class GUIText : Behaviour
    {
        public string text { get; set; }
    }

    public static class RenderSettings
    {
        public static bool fog { get; set; }
        public static float fogDensity { get; set; }
        public static Material skybox { get; set; }
    }
}
