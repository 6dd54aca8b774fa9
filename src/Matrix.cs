using UnityEngine;

/// <summary>
/// A rotation about one axis, by degrees, in Unity's convention (as Quaternion.Euler).
/// </summary>
public class Matrix
{
    private Quaternion _rotation;

    private Matrix(Quaternion rotation)
    {
        _rotation = rotation;
    }

    public static Matrix RotateY(float degrees)
    {
        return new Matrix(Quaternion.Euler(0, degrees, 0));
    }

    public static Matrix RotateZ(float degrees)
    {
        return new Matrix(Quaternion.Euler(0, 0, degrees));
    }

    public Vector3 TransformVector(Vector3 vector)
    {
        return _rotation * vector;
    }
}
