/*
 * Gives a GameObject a minimal script inspector: it answers the game_object key itself and
 * forwards every other key to a GameObjectInspector component on the same object.
 */
using EVVONEX.Core.BFScript;
using UnityEngine;

public class DefaultGameObjectInspector : MonoBehaviour, IScriptInspectable
{
	private IScriptInspectable _gameObjectInspector;

	public object ScriptGet(object key_)
	{
		switch ((key_ == null) ? "" : key_.ToString())
		{
		case "game_object":
			return ScriptDefault;
		default:
			return ScriptDefault.AsScriptInspectable()?.ScriptGet(key_);
		}
	}

	public bool ScriptIsSet(object key_)
	{
		switch ((key_ == null) ? "" : key_.ToString())
		{
		case "game_object":
			return true;
		default:
			if (ScriptDefault == null)
			{
				return false;
			}
			return ScriptDefault.AsScriptInspectable().ScriptIsSet(key_);
		}
	}

	public bool ScriptTryGet(object key_, out object result_)
	{
		switch ((key_ == null) ? "" : key_.ToString())
		{
		case "game_object":
			result_ = ScriptDefault;
			return true;
		default:
			IScriptInspectable inspectable = ScriptDefault.AsScriptInspectable();
			if (inspectable != null)
			{
				return inspectable.ScriptTryGet(key_, out result_);
			}
			result_ = null;
			return false;
		}
	}

	protected IScriptInspectable ScriptDefault
	{
		get
		{
			// Reuses an existing GameObjectInspector or adds one, then caches it, so the first
			// lookup of any key may add a component to the GameObject.
			if (_gameObjectInspector == null)
			{
				GameObjectInspector inspector = base.gameObject.GetComponent<GameObjectInspector>();
				_gameObjectInspector = inspector != null ? inspector : base.gameObject.AddComponent<GameObjectInspector>();
			}
			return _gameObjectInspector;
		}
	}
}
