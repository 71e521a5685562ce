/*
 * Returns a copy of a vector with one component replaced. Vectors are structs passed by value, so
 * the caller's vector is unchanged, which Vector3GetterSetter relies on for component writes.
 */
using UnityEngine;

public static class VectorExtensions
{
    public static Vector2 WithX( this Vector2 v_, float f_ )
    {
        v_.x = f_;
        return v_;
    }

    public static Vector2 WithY( this Vector2 v_, float f_ )
    {
        v_.y = f_;
        return v_;
    }

    public static Vector3 WithX( this Vector3 v_, float f_ )
    {
        v_.x = f_;
        return v_;
    }

    public static Vector3 WithY( this Vector3 v_, float f_ )
    {
        v_.y = f_;
        return v_;
    }

    public static Vector3 WithZ( this Vector3 v_, float f_ )
    {
        v_.z = f_;
        return v_;
    }
}
