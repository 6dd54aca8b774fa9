/*
 * Describes a club as an id, a mesh id and four material descriptions for its handle, stick, base
 * and rubber parts. Each material pairs a resource path with main and specular colors and a
 * shininess value.
 */
using UnityEngine;

namespace GolfMini
{
    public class Club
    {
        public int Id { get; set; }
        public int MeshId { get; set; }
        public MaterialProperties HandleMaterial { get; set; }
        public MaterialProperties StickMaterial { get; set; }
        public MaterialProperties BaseMaterial { get; set; }
        public MaterialProperties RubberMaterial { get; set; }
    }

    public class MaterialProperties
    {
        public string ResourcePath { get; set; }
        public ColorInfo MainColor { get; set; }
        public ColorInfo SpecularColor { get; set; }
        public float Shininess { get; set; }
    }

    public class ColorInfo
    {
        public float r { get; set; }
        public float g { get; set; }
        public float b { get; set; }
        public float a { get; set; }
        /// <summary>
        /// Copies the four channels straight into a Unity Color with no scaling, so stored values
        /// must already be on Color's float scale.
        /// </summary>
        public Color ToUnityColor()
        {
            return new Color() { r = r, g = g, b = b, a = a };
        }
    }

}
