/*
 * Extension methods that rotate a point about a pivot, which defaults to the origin: subtract the
 * pivot, rotate, then add it back. Example: (1, 0, 0) rotated 90 degrees about y gives (0, 0, -1).
 */
using UnityEngine;

public static class Utilities
{
    public static Vector3 Rotated(this Vector3 vector, Quaternion rotation, Vector3 pivot = default)
        => rotation * (vector - pivot) + pivot;

    public static Vector3 Rotated(this Vector3 vector, Vector3 rotation, Vector3 pivot = default)
        => vector.Rotated(Quaternion.Euler(rotation), pivot);

    public static Vector3 Rotated(this Vector3 vector, float x = 0f, float y = 0f, float z = 0f, Vector3 pivot = default)
        => vector.Rotated(Quaternion.Euler(x, y, z), pivot);
}
