using UnityEngine;

/// <summary>Transform-tree helpers.</summary>
public static class Utility
{
	/// <summary>The first descendant of that name, depth first; null if none.</summary>
	public static GameObject GetNamedChild(GameObject go_, string name_)
	{
		return GuiHelper.GetNamedChild(go_, name_);
	}

	/// <summary>Whether child_ is parent_ or below it.</summary>
	public static bool IsChild(Transform parent_, Transform child_)
	{
		for (var t = child_; t != null; t = t.parent)
			if (t == parent_) return true;
		return false;
	}
}
