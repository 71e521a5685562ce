using UnityEngine;

/// <summary>Passes the engine's Start of a UX object's GameObject on to the UX object.</summary>
public class OnUnityEventComponent : MonoBehaviour
{
	public ScriptableUXObject Handler;

	/// <summary>True once the engine has started the GameObject (a pooled one keeps it).</summary>
	public bool Started { get; private set; }

	void Start()
	{
		Started = true;
		if (Handler != null) Handler.Start();
	}
}
