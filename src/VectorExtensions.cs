/*
 * Extension methods that return a new Vector3 or Vector2 with one component replaced or mapped
 * through a function, copying the others. Vectors are structs, so the caller's value is untouched
 * and the result must be assigned back, as in p = p.ChangeY(0).
 */
using System;
using UnityEngine;

/// <summary>
/// Copies of a vector with one component replaced.
/// </summary>
public static class VectorExtensions
{
    public static Vector3 ChangeX(this Vector3 v, float x)
    {
        return new Vector3(x, v.y, v.z);
    }

    public static Vector3 ChangeY(this Vector3 v, float y)
    {
        return new Vector3(v.x, y, v.z);
    }

    public static Vector3 ChangeZ(this Vector3 v, float z)
    {
        return new Vector3(v.x, v.y, z);
    }

    /// <summary>
    /// The function receives the old component, so ChangeX(x =&gt; x + 1) on (1, 2, 3) gives (2, 2,
    /// 3).
    /// </summary>
    public static Vector3 ChangeX(this Vector3 v, Func<float, float> change)
    {
        return new Vector3(change(v.x), v.y, v.z);
    }

    public static Vector3 ChangeY(this Vector3 v, Func<float, float> change)
    {
        return new Vector3(v.x, change(v.y), v.z);
    }

    public static Vector2 ChangeX(this Vector2 v, float x)
    {
        return new Vector2(x, v.y);
    }

    public static Vector2 ChangeY(this Vector2 v, float y)
    {
        return new Vector2(v.x, y);
    }

    /// <summary>
    /// Drops z, so (1, 2, 3) becomes (1, 2).
    /// </summary>
    public static Vector2 ToVector2XY(this Vector3 v)
    {
        return new Vector2(v.x, v.y);
    }
}
