using UnityEngine;

/// <summary>Keeps its GameObject on the target's position and rotation without being its child.</summary>
public class ObjectTracker : MonoBehaviour
{
	public GameObject target;

	void LateUpdate()
	{
		if (target == null) return;
		transform.position = target.transform.position;
		transform.rotation = target.transform.rotation;
	}
}
