using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Debug read-out: the latest value of each named variable and ray, for a debug display to show.
/// </summary>
public static class Dbg
{
    private static Dictionary<string, object> _vars = new Dictionary<string, object>();
    private static Dictionary<string, Vector3[]> _rays = new Dictionary<string, Vector3[]>();

    public static IDictionary<string, object> Vars
    {
        get { return _vars; }
    }

    /// <summary>
    /// Each ray as { origin, direction }.
    /// </summary>
    public static IDictionary<string, Vector3[]> Rays
    {
        get { return _rays; }
    }

    public static void Var(string name, object value)
    {
        _vars[name] = value;
    }

    /// <summary>
    /// Keeps the ray until replaced under the same name.
    /// </summary>
    public static void PersistentRay(string name, Vector3 origin, Vector3 direction)
    {
        _rays[name] = new[] { origin, direction };
    }
}
