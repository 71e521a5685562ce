/*
 * Exposes a Camera's GameObject to the script layer through string keys. ScriptGet, ScriptIsSet
 * and ScriptTryGet share one key set: each turns the key into a string, mapping null to "<null>",
 * and returns the matching inherited property. They differ only on unknown keys, where ScriptGet
 * throws, ScriptIsSet returns false and ScriptTryGet returns false with a null result. Create
 * reuses or attaches a CameraInspector on the camera's GameObject.
 */
using UnityEngine;
using System;
using System.Reflection;
using EVVONEX.Core;
using EVVONEX.Core.BFScript;
public class CameraInspector: GameObjectInspector, IScriptInspectable
{
    /// <summary>
    /// Public instance lookup used when resolving ScriptGetComponent through reflection.
    /// </summary>
    private const BindingFlags ScriptMethodBindFlags = BindingFlags.FlattenHierarchy | BindingFlags.Instance | BindingFlags.Public;
    /// <summary>
    /// Static, so the reflection lookup is done once and shared by every inspector.
    /// </summary>
    private static MethodInfo _ScriptMethod_ScriptGetComponent_info_;
    /// <summary>
    /// Per instance, because the wrapper is bound to this inspector.
    /// </summary>
    private ScriptFunction _ScriptMethod_ScriptGetComponent;
    private ScriptFunction ScriptMethod_ScriptGetComponent
    {
        get {
            _ScriptMethod_ScriptGetComponent_info_ = _ScriptMethod_ScriptGetComponent_info_ ?? GetType().GetMethod<Func<string,object>>("ScriptGetComponent", ScriptMethodBindFlags);
            // Built on first read and then cached, so repeated reads of "get_component" return the
            // same ScriptFunction object.
            _ScriptMethod_ScriptGetComponent = _ScriptMethod_ScriptGetComponent ?? ScriptFunction.Create(this, _ScriptMethod_ScriptGetComponent_info_, true, false);
            return _ScriptMethod_ScriptGetComponent;
        }
    }
    /// <summary>
    /// Adding a key means adding it to this switch, ScriptIsSet and ScriptTryGet, or the three will
    /// disagree.
    /// </summary>
    public object ScriptGet(object key_)
    {
        // A null key becomes "<null>", which matches no case and so reaches the default branch.
        switch (key_ == null ? "<null>" : key_.ToString())
        {
            case "child_count": return ChildCount;
            case "children": return Children;
            case "components": return Components;
            case "control": return Control;
            case "get_component": return ScriptMethod_ScriptGetComponent;
            case "line": return Line;
            case "local_position": return LocalPosition;
            case "local_rotation": return LocalRotation;
            case "name": return Name;
            case "parent": return Parent;
            case "particle_system": return ParticleSystem;
            case "position": return Position;
            case "rotation": return Rotation;
            case "scale": return Scale;
            case "tint": return Tint;
            case "trail": return Trail;
            case "transform": return Transform;
            case "visible": return Visible;
            // The exception message is the key's text, for example "<null>" for a null key.
            default: throw new ArgumentException(key_ == null ? "<null>" : key_.ToString());
        }
    }
	public bool ScriptIsSet(object key_)
	{
		// Every key that ScriptGet accepts answers true here; any other key answers false.
		switch (key_ == null ? "<null>" : key_.ToString())
		{
			case "child_count": return true;
			case "children": return true;
			case "components": return true;
			case "control": return true;
			case "get_component": return true;
			case "line": return true;
			case "local_position": return true;
			case "local_rotation": return true;
			case "name": return true;
			case "parent": return true;
			case "particle_system": return true;
			case "position": return true;
			case "rotation": return true;
			case "scale": return true;
			case "tint": return true;
			case "trail": return true;
			case "transform": return true;
			case "visible": return true;
			default: return false;
		}
	}
    /// <summary>
    /// Same dispatch as ScriptGet, but an unknown key does not throw.
    /// </summary>
    public bool ScriptTryGet(object key_, out object result_)
    {
        switch (key_ == null ? "<null>" : key_.ToString())
        {
			case "child_count":
				result_ = ChildCount;
				return true;
			case "children":
				result_ = Children;
				return true;
			case "components":
				result_ = Components;
				return true;
			case "control":
				result_ = Control;
				return true;
			case "get_component":
				result_ = ScriptMethod_ScriptGetComponent;
				return true;
			case "line":
				result_ = Line;
				return true;
			case "local_position":
				result_ = LocalPosition;
				return true;
			case "local_rotation":
				result_ = LocalRotation;
				return true;
			case "name":
				result_ = Name;
				return true;
			case "parent":
				result_ = Parent;
				return true;
			case "particle_system":
				result_ = ParticleSystem;
				return true;
			case "position":
				result_ = Position;
				return true;
			case "rotation":
				result_ = Rotation;
				return true;
			case "scale":
				result_ = Scale;
				return true;
			case "tint":
				result_ = Tint;
				return true;
			case "trail":
				result_ = Trail;
				return true;
			case "transform":
				result_ = Transform;
				return true;
			case "visible":
				result_ = Visible;
				return true;
            // The out parameter must be assigned on every path, so unknown keys get null.
            default:
                result_ = null;
                return false;
        }
    }
    public static IScriptInspectable Create(object object_)
    {
        // A null or non-Camera argument makes the cast yield null, and Create then returns null.
        Camera this_ = object_ as Camera;
        if (this_ != null)
        {
            // Reusing an existing component means repeated Create calls for one camera do not
            // stack extra inspectors.
            CameraInspector inspector_ = this_.gameObject.GetComponent<CameraInspector>();
            return inspector_ != null ? inspector_ : this_.gameObject.AddComponent<CameraInspector>();
        }
        return null;
    }
}
