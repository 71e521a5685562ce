/*
 * Lets scripts work on a GameObject by key: ScriptTryGet maps a fixed set of string keys to this
 * object's properties, and ScriptGet and ScriptIsSet are built on it. Place, rotation, scale,
 * visibility and tint come back as GetterSetter objects. Each is made on first read and cached, so
 * every later read returns the same instance. A script's get_component key returns a
 * ScriptFunction wrapping ScriptGetComponent, which looks up components by class name.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using EVVONEX.Core;
using EVVONEX.Core.BFScript;
using EVVONEX.Core.Values;
using UnityEngine;

/// <summary>
/// A GameObject as scripts see it: its place (world and local), scale, tint, visibility, tree and components,
/// each place or look a value scripts can read, set and bind to.
/// </summary>
public class GameObjectInspector : MonoBehaviour, IScriptInspectable
{
	/// <summary>
	/// Public instance members, including inherited ones, are what the reflection lookup for
	/// ScriptGetComponent may find.
	/// </summary>
	const BindingFlags ScriptMethodBindFlags = BindingFlags.FlattenHierarchy | BindingFlags.Instance | BindingFlags.Public;
	ScriptFunction _getComponent;
	GetterSetter<Vector3> _position, _localPosition, _rotation, _localRotation, _scale;
	GetterSetter<Color> _tint;
	GetterSetter<bool> _visible;

	public int ChildCount { get { return transform.childCount; } }

	/// <summary>
	/// Builds a new list on every read, so the caller gets a snapshot of the direct children only,
	/// not grandchildren.
	/// </summary>
	public List<GameObject> Children
	{
		get
		{
			var list = new List<GameObject>();
			foreach (Transform child in transform) list.Add(child.gameObject);
			return list;
		}
	}

	public Component[] Components { get { return GetComponents<Component>(); } }
	public dfControl Control { get { return GetComponent<dfControl>(); } }
	public LineRenderer Line { get { return GetComponent<LineRenderer>(); } }
	public TrailRenderer Trail { get { return GetComponent<TrailRenderer>(); } }
	public ParticleSystem ParticleSystem { get { return GetComponent<ParticleSystem>(); } }
	public string Name { get { return gameObject.name; } }
	public GameObject Parent { get { return transform.parent != null ? transform.parent.gameObject : null; } }
	public Transform Transform { get { return transform; } }

	/// <summary>
	/// The getter and setter lambdas read the transform at call time, so the cached object always
	/// reflects the current position.
	/// </summary>
	public GetterSetter<Vector3> Position { get { return _position ?? (_position = new GetterSetter<Vector3>(() => transform.position, v => transform.position = v)); } }
	public GetterSetter<Vector3> LocalPosition { get { return _localPosition ?? (_localPosition = new GetterSetter<Vector3>(() => transform.localPosition, v => transform.localPosition = v)); } }
	/// <summary>
	/// Rotation is exposed as Euler angles in degrees, not as a quaternion.
	/// </summary>
	public GetterSetter<Vector3> Rotation { get { return _rotation ?? (_rotation = new GetterSetter<Vector3>(() => transform.eulerAngles, v => transform.eulerAngles = v)); } }
	public GetterSetter<Vector3> LocalRotation { get { return _localRotation ?? (_localRotation = new GetterSetter<Vector3>(() => transform.localEulerAngles, v => transform.localEulerAngles = v)); } }
	public GetterSetter<Vector3> Scale { get { return _scale ?? (_scale = new GetterSetter<Vector3>(() => transform.localScale, v => transform.localScale = v)); } }
	/// <summary>
	/// Visible reads activeSelf, so an object whose parent is inactive still reads as true.
	/// </summary>
	public GetterSetter<bool> Visible { get { return _visible ?? (_visible = new GetterSetter<bool>(() => gameObject.activeSelf, v => gameObject.SetActive(v))); } }

	/// <summary>The colour of the renderer's material (white when there is no renderer).</summary>
	public GetterSetter<Color> Tint
	{
		get
		{
			// The renderer is looked up on each get and set, so one added later is picked up.
			// Reading Renderer.material gives this renderer its own material instance. With no
			// renderer, a set does nothing.
			return _tint ?? (_tint = new GetterSetter<Color>(
				() => { var r = GetComponent<Renderer>(); return r != null ? r.material.color : Color.white; },
				v => { var r = GetComponent<Renderer>(); if (r != null) r.material.color = v; }));
		}
	}

	/// <summary>The component of that class name on the GameObject, or null.</summary>
	public object ScriptGetComponent(string type_)
	{
		// Only the short class name is compared, with no namespace and no base types, and the
		// first match in GetComponents order wins.
		foreach (var c in GetComponents<Component>())
			if (c.GetType().Name == type_) return c;
		return null;
	}

	ScriptFunction GetComponentFunction
	{
		get
		{
			// Created once and bound to this instance, then reused for every get_component read.
			return _getComponent ?? (_getComponent = ScriptFunction.Create(this, GetType().GetMethod<Func<string, object>>("ScriptGetComponent", ScriptMethodBindFlags), true, false));
		}
	}

	public object ScriptGet(object key_)
	{
		object result;
		if (ScriptTryGet(key_, out result)) return result;
		// An unknown key, or a null key (seen as "<null>"), raises ArgumentException carrying the
		// key's text.
		throw new ArgumentException(key_ == null ? "<null>" : key_.ToString());
	}

	public bool ScriptIsSet(object key_)
	{
		object result;
		// True means the key is known, not that its value is non-null: "parent" on a root object
		// is set but gives null.
		return ScriptTryGet(key_, out result);
	}

	public bool ScriptTryGet(object key_, out object result_)
	{
		// A null key becomes "<null>", which matches no case and falls to the default, so it
		// yields false rather than throwing.
		switch (key_ == null ? "<null>" : key_.ToString())
		{
			case "child_count": result_ = ChildCount; return true;
			case "children": result_ = Children; return true;
			case "components": result_ = Components; return true;
			case "control": result_ = Control; return true;
			case "get_component": result_ = GetComponentFunction; return true;
			case "line": result_ = Line; return true;
			case "local_position": result_ = LocalPosition; return true;
			case "local_rotation": result_ = LocalRotation; return true;
			case "name": result_ = Name; return true;
			case "parent": result_ = Parent; return true;
			case "particle_system": result_ = ParticleSystem; return true;
			case "position": result_ = Position; return true;
			case "rotation": result_ = Rotation; return true;
			case "scale": result_ = Scale; return true;
			case "tint": result_ = Tint; return true;
			case "trail": result_ = Trail; return true;
			case "transform": result_ = Transform; return true;
			case "visible": result_ = Visible; return true;
			default: result_ = null; return false;
		}
	}
}
