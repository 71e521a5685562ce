// Stands in for Daikon Forge GUI's manager (the UI root): screen size, camera, and a plain text picture of the visible controls.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;

[Serializable]
public class dfGUIManager : MonoBehaviour, IDFControlHost
{
	public int FixedWidth = 1280;
	public int FixedHeight = 720;
	public Camera RenderCamera;

	/// <summary>The first active manager; one named "UI Root" is made when there is none.</summary>
	public static dfGUIManager Default
	{
		get { return FindObjectOfType<dfGUIManager>() ?? new GameObject("UI Root").AddComponent<dfGUIManager>(); }
	}

	public Vector2 GetScreenSize() { return new Vector2(FixedWidth, FixedHeight); }

	/// <summary>Makes the control a root of this manager's tree.</summary>
	public void AddControl(dfControl child) { child.transform.SetParent(transform, false); }

	public T AddControl<T>() where T : dfControl { return (T)AddControl(typeof(T)); }

	public dfControl AddControl(Type controlType)
	{
		var c = (dfControl)new GameObject(controlType.Name).AddComponent(controlType);
		AddControl(c);
		return c;
	}

	/// <summary>The active controls with no parent control, back to front.</summary>
	static IEnumerable<dfControl> Roots()
	{
		return FindObjectsOfType<dfControl>().Where(c => c.Parent == null).OrderBy(c => c.ZOrder);
	}

	static bool Shown(dfControl c) { return c.gameObject.activeInHierarchy && c.IsVisible; }

	/// <summary>
	/// One line per visible control, indented two spaces a level: name, (kind), then its text, sprite or value,
	/// and "disabled" when it is.
	/// </summary>
	public static string RenderText()
	{
		var sb = new StringBuilder();
		foreach (var root in Roots()) Render(root, 0, sb);
		return sb.ToString();
	}

	static void Render(dfControl c, int depth, StringBuilder sb)
	{
		if (!Shown(c)) return;
		sb.Append(' ', depth * 2).Append(c.name).Append(" (").Append(c.GetType().Name).Append(')').Append(c.Describe());
		sb.AppendLine(c.IsEnabled ? "" : " disabled");
		foreach (var child in c.Controls.ToArray()) Render(child, depth + 1, sb);
	}

	/// <summary>
	/// The visible control at a path of GameObject names, "town_dialog/ShopButton": each name is looked for
	/// anywhere below the previous match (the first among the roots, the uppermost first, as a tap meets them), a "(Clone)" suffix ignored;
	/// "NAME[N]" is the Nth of that name (from 1), as "Row[2]" for the second of several rows. Null if none.
	/// </summary>
	public static dfControl Find(string path)
	{
		IEnumerable<dfControl> scope = Roots().OrderByDescending(c => c.ZOrder).ToArray();
		dfControl found = null;
		foreach (var step in path.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries))
		{
			var part = step;
			int nth = 1, open = step.LastIndexOf('[');
			if (open > 0 && step.EndsWith("]") && int.TryParse(step.Substring(open + 1, step.Length - open - 2), out nth)) part = step.Substring(0, open);
			else nth = 1;
			found = Descendants(scope).Where(c => c.name == part || c.name == part + "(Clone)").Skip(nth - 1).FirstOrDefault();
			if (found == null) return null;
			scope = found.Controls.ToArray();
		}
		return found;
	}

	static IEnumerable<dfControl> Descendants(IEnumerable<dfControl> level)
	{
		var queue = new Queue<dfControl>(level);
		while (queue.Count > 0)
		{
			var c = queue.Dequeue();
			if (!Shown(c)) continue;
			yield return c;
			foreach (var child in c.Controls.ToArray()) queue.Enqueue(child);
		}
	}
}
