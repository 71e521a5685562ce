/*
 * Exposes a copy of a UnityEngine.Bounds to scripts: five read-only vectors converted to FVector3
 * and four operations wrapped as ScriptFunction objects. Each ScriptFunction is built on first
 * request for this instance from a MethodInfo that is looked up once and shared by every instance.
 * The three script methods share one key table; ScriptGet throws on an unknown key where
 * ScriptTryGet returns false. The operations return new bounds or values and never change the
 * stored copy.
 */
using EVVONEX.Core;
using EVVONEX.Core.BFScript;
using EVVONEX.Core.Math;
using EVVONEX.Hammer;
using System;
using UnityEngine;

using FULLTYPENAME = UnityEngine.Bounds;

public class BoundsInspector : IScriptInspectable
{
    public BoundsInspector(object bounds)
    {
        // Unboxing copies the struct, so later changes to the caller's bounds are not seen; a
        // non-Bounds argument throws InvalidCastException and null throws NullReferenceException.
        mBounds = (FULLTYPENAME)bounds;
    }
    private ScriptFunction _ScriptMethod_EncapsulatePoint;
    private static System.Reflection.MethodInfo _ScriptMethod_EncapsulatePoint_info_;
    private ScriptFunction ScriptMethod_EncapsulatePoint
    {
        get
        {
            // The static MethodInfo is found by name and delegate signature, here a Bounds
            // returned from an IVector3 argument.
            _ScriptMethod_EncapsulatePoint_info_ = _ScriptMethod_EncapsulatePoint_info_ ?? this.GetType().GetMethod<Func<IVector3, FULLTYPENAME>>("EncapsulatePoint");
            // The ScriptFunction is bound to this instance, so it is cached per instance while the
            // MethodInfo is shared.
            _ScriptMethod_EncapsulatePoint =
                _ScriptMethod_EncapsulatePoint ??
                ScriptFunction.Create(this, _ScriptMethod_EncapsulatePoint_info_);
            return _ScriptMethod_EncapsulatePoint;
        }
    }
    private ScriptFunction _ScriptMethod_Encapsulate;
    private static System.Reflection.MethodInfo _ScriptMethod_Encapsulate_info_;
    private ScriptFunction ScriptMethod_Encapsulate
    {
        get
        {
            _ScriptMethod_Encapsulate_info_ = _ScriptMethod_Encapsulate_info_ ?? this.GetType().GetMethod<Func<FULLTYPENAME, FULLTYPENAME>>("Encapsulate");
            _ScriptMethod_Encapsulate =
                _ScriptMethod_Encapsulate ??
                ScriptFunction.Create(this, _ScriptMethod_Encapsulate_info_);
            return _ScriptMethod_Encapsulate;
        }
    }
    private ScriptFunction _ScriptMethod_Intersects;
    private static System.Reflection.MethodInfo _ScriptMethod_Intersects_info_;
    private ScriptFunction ScriptMethod_Intersects
    {
        get
        {
            _ScriptMethod_Intersects_info_ = _ScriptMethod_Intersects_info_ ?? this.GetType().GetMethod<Func<FULLTYPENAME, Boolean>>("Intersects");
            _ScriptMethod_Intersects =
                _ScriptMethod_Intersects ??
                ScriptFunction.Create(this, _ScriptMethod_Intersects_info_);
            return _ScriptMethod_Intersects;
        }
    }
    private ScriptFunction _ScriptMethod_SqrDistance;
    private static System.Reflection.MethodInfo _ScriptMethod_SqrDistance_info_;
    private ScriptFunction ScriptMethod_SqrDistance
    {
        get
        {
            _ScriptMethod_SqrDistance_info_ = _ScriptMethod_SqrDistance_info_ ?? this.GetType().GetMethod<Func<IVector3, FixedPointNumber>>("SqrDistance");
            _ScriptMethod_SqrDistance =
                _ScriptMethod_SqrDistance ??
                ScriptFunction.Create(this, _ScriptMethod_SqrDistance_info_);
            return _ScriptMethod_SqrDistance;
        }
    }
    /// <summary>
    /// Held by value; every member reads this copy.
    /// </summary>
    private FULLTYPENAME mBounds;
    #region IScriptInspectable Implementation
    public object ScriptGet(object key_)
    {
        switch (key_?.ToString())
        {
        case "center":
            return Center;
        case "encapsulate":
            return ScriptMethod_Encapsulate;
        case "encapsulate_point":
            return ScriptMethod_EncapsulatePoint;
        case "extents":
            return Extents;
        case "intersects":
            return ScriptMethod_Intersects;
        case "max":
            return Max;
        case "min":
            return Min;
        case "size":
            return Size;
        case "sqr_dist":
            return ScriptMethod_SqrDistance;
        default: break;
        }
        // Unknown keys end in an ArgumentException naming the key, with null reported as "<null>".
        throw new ArgumentException(key_?.ToString() ?? "<null>");
    }
    public bool ScriptIsSet(object key_)
    {
        switch (key_?.ToString())
        {
        case "center":
            return true;
        case "encapsulate":
            return true;
        case "encapsulate_point":
            return true;
        case "extents":
            return true;
        case "intersects":
            return true;
        case "max":
            return true;
        case "min":
            return true;
        case "size":
            return true;
        case "sqr_dist":
            return true;
        default: break;
        }
        // Matches the keys of ScriptGet and ScriptTryGet; any other key, null included, is not
        // set.
        return false;
    }
    public bool ScriptTryGet(object key_, out object result_)
    {
        switch (key_?.ToString())
        {
        case "center":
            result_ = Center;
            return true;
        case "encapsulate":
            result_ = ScriptMethod_Encapsulate;
            return true;
        case "encapsulate_point":
            result_ = ScriptMethod_EncapsulatePoint;
            return true;
        case "extents":
            result_ = Extents;
            return true;
        case "intersects":
            result_ = ScriptMethod_Intersects;
            return true;
        case "max":
            result_ = Max;
            return true;
        case "min":
            result_ = Min;
            return true;
        case "size":
            result_ = Size;
            return true;
        case "sqr_dist":
            result_ = ScriptMethod_SqrDistance;
            return true;
        default: break;
        }
        result_ = null;
        return false;
    }
    #endregion
    public FVector3 Center
    {
        get
        {
            // Each vector property converts the matching Bounds member to FVector3 on every read.
            return mBounds.center.ToFVector3();
        }
    }
    public FVector3 Extents
    {
        get
        {
            return mBounds.extents.ToFVector3();
        }
    }
    public FVector3 Min
    {
        get
        {
            return mBounds.min.ToFVector3();
        }
    }
    public FVector3 Max
    {
        get
        {
            return mBounds.max.ToFVector3();
        }
    }
    public FVector3 Size
    {
        get
        {
            return mBounds.size.ToFVector3();
        }
    }
    public FULLTYPENAME EncapsulatePoint(IVector3 point)
    {
        // r is a struct copy, so Encapsulate grows only the returned bounds. Example: bounds
        // centred at 0 with size 2 and the point (3,0,0) give min x -1 and max x 3.
        var r = mBounds;
        r.Encapsulate(point.ToFVector3().ToVector3());
        return r;
    }
    public FULLTYPENAME Encapsulate(FULLTYPENAME bounds)
    {
        // Same copying rule: the result covers both boxes while mBounds keeps its size.
        var r = mBounds;
        r.Encapsulate(bounds);
        return r;
    }
    public Boolean Intersects(FULLTYPENAME bounds)
    {
        // Delegates to Bounds.Intersects on the stored copy.
        return mBounds.Intersects(bounds);
    }
    public FixedPointNumber SqrDistance(IVector3 point)
    {
        // The point goes through FVector3 to a float Vector3, and the float squared distance, 0
        // for a point inside, is converted to FixedPointNumber.
        return mBounds.SqrDistance(point.ToFVector3().ToVector3()).ToFixedPointNumber();
    }
}
