// Stand-ins for the Unity component types that the Unity 4 shortcuts (rigidbody, collider, camera,
// audio, guiText, renderer) return. Their members come with the physics and rendering stand-ins.
namespace UnityEngine
{
    public class Rigidbody : Component { }

    public class Collider : Component { }

    public class Renderer : Component { }

    public class Camera : Behaviour { }

    public class AudioSource : Behaviour { }

    public class GUIText : Behaviour { }
}
