/*
 * Wraps a Vector3 getter/setter pair as a GetterSetter and also lets scripts read on_change, scope
 * and per-component x, y and z values. Each component is a GetterSetter<float>, created on first
 * use and then cached. It reads the current vector and writes back a whole vector with one
 * component replaced, so component writes go through this object's Set. Changing Scope passes the
 * new value on to any components already created.
 */
using System;
using EVVONEX.Core.BFScript;
using EVVONEX.Core.Values;
using UnityEngine;

public class Vector3GetterSetter : GetterSetter< Vector3 >, IScriptInspectable
{
    public Vector3GetterSetter( Func< Vector3 > get_, Action< Vector3 > set_, string scope_ = null, bool strict_ = true ) : base( get_, set_, scope_, strict_ )
    {
    }

    public object ScriptGet( object key_ )
    {
        switch ( key_?.ToString() )
        {
            case "on_change":
                return OnChange;
            case "scope":
                return Scope;
            case "x":
                return X;
            case "y":
                return Y;
            case "z":
                return Z;
        }
        // Unknown keys throw here, while ScriptIsSet and ScriptTryGet report them as unset.
        throw new ArgumentException( key_?.ToString() ?? "<null>" );
    }

    public bool ScriptIsSet( object key_ )
    {
        switch ( key_?.ToString() )
        {
            case "on_change":
                return true;
            case "scope":
                return true;
            case "x":
                return true;
            case "y":
                return true;
            case "z":
                return true;
        }
        return false;
    }

    public bool ScriptTryGet( object key_, out object result_ )
    {
        switch ( key_?.ToString() )
        {
            case "on_change":
                result_ = OnChange;
                return true;
            case "scope":
                result_ = Scope;
                return true;
            case "x":
                result_ = X;
                return true;
            case "y":
                result_ = Y;
                return true;
            case "z":
                result_ = Z;
                return true;
        }
        result_ = null;
        return false;
    }

    public IValue< float > X
    {
        get
        {
            // Setting X to 5 when the vector is (1, 2, 3) calls Set with (5, 2, 3). The component
            // takes Scope and _strictSet as they are when it is first created, and later changes
            // to _strictSet do not reach it.
            return _x ?? ( _x = new GetterSetter< float >( () => Get().x, v => Set( Get().WithX( v ) ), Scope, _strictSet ) );
        }
    }

    public IValue< float > Y
    {
        get
        {
            return _y ?? ( _y = new GetterSetter< float >( () => Get().y, v => Set( Get().WithY( v ) ), Scope, _strictSet ) );
        }
    }

    public IValue< float > Z
    {
        get
        {
            return _z ?? ( _z = new GetterSetter< float >( () => Get().z, v => Set( Get().WithZ( v ) ), Scope, _strictSet ) );
        }
    }

    /// <summary>
    /// Components created after a scope change pick up the new scope at creation. This setter
    /// updates only those that already exist.
    /// </summary>
    public override string Scope
    {
        get
        {
            return base.Scope;
        }
        set
        {
            base.Scope = value;
            if ( _x != null )
                _x.Scope = value;
            if ( _y != null )
                _y.Scope = value;
            if ( _z != null )
                _z.Scope = value;
        }
    }

    /// <summary>
    /// These stay null until the matching X, Y or Z property is first read.
    /// </summary>
    private GetterSetter< float > _x, _y, _z;
}
