/*
 * Rotates a point about a pivot by rotating its offset from the pivot, and wraps angles into
 * -180..180 with both ends inclusive.
 */
using UnityEngine;

public class MathHelpers
{
    public static Vector3 RotatePointAroundPivot(Vector3 point, Vector3 pivot, Quaternion rotation)
    {
        return rotation * (point - pivot) + pivot;
    }

    public static float NormalizeAngle180(float angle)
    {
        // Normalize to -180 .. 180
        while (angle < -180) angle += 360;
        while (angle > 180) angle -= 360;

        return angle;
    }
}
