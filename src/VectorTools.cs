/*
 * Extension helpers for Unity vectors: rotating and scaling a point about a pivot, per-component
 * absolute values, approximate equality, and replacing non-finite components with zero.
 */
using UnityEngine;

public static class VectorTools
{
    /// <summary>
    /// Source: https://discussions.unity.com/t/solved-rotate-an-offset-from-a-pivot-point/182137/2
    /// </summary>
    public static Vector3 TransformPoint(this Vector3 pointToTransform, Vector3 pivot, Vector3 rotation, Vector3 scale)
    {
        // The point is first made relative to the pivot. The TRS matrix then scales and rotates
        // that offset and adds the pivot back. Example: point (2,0,0), pivot (1,0,0), rotation
        // (0,0,90) and unit scale give offset (1,0,0), rotated to (0,1,0), so the result is
        // (1,1,0).
        return Matrix4x4.TRS(pivot, Quaternion.Euler(rotation), scale).MultiplyPoint(pointToTransform - pivot);
    }

    public static Vector2 Abs(this Vector2 vec)
    {
        return new Vector2(Mathf.Abs(vec.x), Mathf.Abs(vec.y));
    }

    public static Vector3 Abs(this Vector3 vec)
    {
        return new Vector3(Mathf.Abs(vec.x), Mathf.Abs(vec.y), Mathf.Abs(vec.z));
    }

    public static bool IsAproximately(this Vector2 vec1, Vector2 vec2)
    {
        if (!Mathf.Approximately(vec1.x, vec2.x))
        {
            return false;
        }
        if (!Mathf.Approximately(vec1.y, vec2.y))
        {
            return false;
        }

        return true;
    }

    public static bool IsAproximately(this Vector3 vec1, Vector3 vec2)
    {
        return Mathf.Approximately(vec1.x, vec2.x) &&
               Mathf.Approximately(vec1.y, vec2.y) &&
               Mathf.Approximately(vec1.z, vec2.z);
    }

    /// <summary>
    /// NaN and either infinity become 0 in each component, and finite values pass through
    /// unchanged. The struct parameter is a copy, so the caller's vector is left as it was.
    /// </summary>
    public static Vector2 FixNaN(this Vector2 source)
    {
        if(float.IsNaN(source.x) || float.IsInfinity(source.x))
        {
            source.x = 0;
        }

        if(float.IsNaN(source.y) || float.IsInfinity(source.y))
        {
            source.y = 0;
        }

        return source;
    }
}
