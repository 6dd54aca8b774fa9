// Namespaces that files import but take nothing from: each gets one empty class so that the
// using directives resolve.

namespace Talletra.Extensions
{
    /// <summary>
    /// Each anchor is internal, static and empty, so it adds nothing usable outside the assembly
    /// and can't be instantiated. The repeated name doesn't clash because each copy sits in its own
    /// namespace.
    /// </summary>
    internal static class NamespaceAnchor
    {
    }
}

namespace Talletra.Extensions.Math
{
    internal static class NamespaceAnchor
    {
    }
}

namespace Talletra.Animation
{
    internal static class NamespaceAnchor
    {
    }
}

namespace Talletra.UI.Manager
{
    internal static class NamespaceAnchor
    {
    }
}

namespace Talletra.Services
{
    internal static class NamespaceAnchor
    {
    }
}

namespace Talletra.Util
{
    internal static class NamespaceAnchor
    {
    }
}

namespace Talletra.Net
{
    internal static class NamespaceAnchor
    {
    }
}

namespace Talletra.UnityPlatformUtils
{
    internal static class NamespaceAnchor
    {
    }
}

namespace Talletra.Flows.InterruptedYield
{
    internal static class NamespaceAnchor
    {
    }
}

namespace Talletra.Singleton
{
    internal static class NamespaceAnchor
    {
    }
}

namespace Talletra.EffectsModule
{
    internal static class NamespaceAnchor
    {
    }
}

namespace GolfMini.Commands
{
    /// <summary>
    /// A type later declared as NamespaceAnchor in any of these namespaces would collide with the
    /// anchor there; types with other names sit beside it freely.
    /// </summary>
    internal static class NamespaceAnchor
    {
    }
}

namespace GolfMini.SDK
{
    internal static class NamespaceAnchor
    {
    }
}

namespace GolfMini.Anim
{
    internal static class NamespaceAnchor
    {
    }
}

namespace GolfMini.Flow
{
    internal static class NamespaceAnchor
    {
    }
}

namespace Ext
{
    internal static class NamespaceAnchor
    {
    }
}

namespace Extensions
{
    internal static class NamespaceAnchor
    {
    }
}

namespace ClientServerCommon
{
    internal static class NamespaceAnchor
    {
    }
}

namespace DorneTra.Unity
{
    internal static class NamespaceAnchor
    {
    }
}
