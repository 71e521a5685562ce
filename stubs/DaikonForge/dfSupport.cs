// Stands in for Daikon Forge GUI's supporting types: atlases, fonts, tweens, markup tokens, editor attributes, rectangle helpers.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

[AttributeUsage(AttributeTargets.Class)]
public class dfCategoryAttribute : Attribute { public dfCategoryAttribute(string category) { Category = category; } public string Category; }

[AttributeUsage(AttributeTargets.Class)]
public class dfTooltipAttribute : Attribute { public dfTooltipAttribute(string tooltip) { Tooltip = tooltip; } public string Tooltip; }

[AttributeUsage(AttributeTargets.Class)]
public class dfHelpAttribute : Attribute { public dfHelpAttribute(string url) { HelpURL = url; } public string HelpURL; }

/// <summary>A set of named sprites.</summary>
[Serializable]
public class dfAtlas : MonoBehaviour
{
	[Serializable]
	public class ItemInfo { public string name; }

	public List<ItemInfo> Items = new List<ItemInfo>();

	public ItemInfo this[string spriteName] { get { return Items.Find(i => i.name == spriteName); } }
}

[Serializable]
public class dfFontBase : MonoBehaviour
{
	public int FontSize = 16;
}

/// <summary>
/// A tween of one member of a component. With nothing drawn there are no frames to animate, so Play sets
/// the end value at once.
/// </summary>
[Serializable]
public class dfTweenComponent<T> : MonoBehaviour
{
	public Component TargetComponent;
	public string TargetMember;
	public T EndValue;

	public void Play()
	{
		if (TargetComponent != null && !string.IsNullOrEmpty(TargetMember))
		{
			var type = TargetComponent.GetType();
			var p = type.GetProperty(TargetMember, BindingFlags.Instance | BindingFlags.Public);
			if (p != null) p.SetValue(TargetComponent, EndValue);
			else type.GetField(TargetMember, BindingFlags.Instance | BindingFlags.Public)?.SetValue(TargetComponent, EndValue);
		}
	}
}

public class dfTweenFloat : dfTweenComponent<float> { }
public class dfTweenVector2 : dfTweenComponent<Vector2> { }
public class dfTweenVector3 : dfTweenComponent<Vector3> { }

public enum dfMarkupTokenType { Invalid, Text, Whitespace, Newline, StartTag, EndTag }

/// <summary>A slice of markup source; pooled, so Reset recycles every token handed out.</summary>
public class dfMarkupToken
{
	static readonly List<dfMarkupToken> pool = new List<dfMarkupToken>();
	static int used;

	public string Source { get; private set; }
	public dfMarkupTokenType TokenType { get; private set; }
	public int StartOffset { get; private set; }
	/// <summary>Inclusive.</summary>
	public int EndOffset { get; private set; }
	public string Value { get { return Source.Substring(StartOffset, EndOffset - StartOffset + 1); } }

	public static dfMarkupToken Obtain(string source, dfMarkupTokenType type, int startIndex, int endIndex)
	{
		if (used == pool.Count) pool.Add(new dfMarkupToken());
		var t = pool[used++];
		t.Source = source;
		t.TokenType = type;
		t.StartOffset = startIndex;
		t.EndOffset = endIndex;
		return t;
	}

	public static void Reset() { used = 0; }
}

/// <summary>A tag attribute of markup; plain text has none, so its pool only needs resetting.</summary>
public class dfMarkupTokenAttribute
{
	public static void Reset() { }
}

public static class dfRectExtensions
{
	/// <summary>Whether a overlaps b grown by the padding on each side.</summary>
	public static bool Intersects(this Rect a, Rect b, RectOffset padding)
	{
		var grown = Rect.MinMaxRect(b.xMin - padding.left, b.yMin - padding.top, b.xMax + padding.right, b.yMax + padding.bottom);
		return a.xMax >= grown.xMin && a.xMin <= grown.xMax && a.yMax >= grown.yMin && a.yMin <= grown.yMax;
	}

	/// <summary>A copy with no negative side.</summary>
	public static RectOffset ConstrainPadding(this RectOffset offset)
	{
		if (offset == null) return new RectOffset();
		return new RectOffset(Math.Max(0, offset.left), Math.Max(0, offset.right), Math.Max(0, offset.top), Math.Max(0, offset.bottom));
	}
}
