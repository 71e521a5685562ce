// Stands in for Daikon Forge GUI's concrete controls (the game's modified form): labels, buttons, sprites, panels, bars, text boxes.
using System;
using UnityEngine;

public enum dfTextScaleMode { None, ScreenResolution, ControlSize, OwnTextSize }

[Flags]
public enum dfSpriteFlip { None = 0, FlipHorizontal = 1, FlipVertical = 2 }

[Serializable]
public class dfLabel : dfControl
{
	[SerializeField] protected string text = "";
	[SerializeField] protected float textScale = 1f;
	[SerializeField] protected dfFontBase font;

	public event PropertyChangedEventHandler<string> TextChanged;

	public string Text
	{
		get { return text; }
		// Only stores the text and raises TextChanged; Daikon Forge's label also invalidates
		// itself, so it is redrawn.
		set
		{
			value = value ?? "";
			if (value == text) return;
			text = value;
			TextChanged?.Invoke(this, value);
		}
	}

	public float TextScale { get { return textScale; } set { textScale = Mathf.Max(0.1f, value); } }
	public dfFontBase Font { get { return font; } set { font = value; } }
	public dfTextScaleMode TextScaleMode;
	public bool ProcessMarkup;
	public bool ColorizeSymbols;
	public int CharacterSpacing;
	public float LineSpacing;
	public bool Outline;
	public int OutlineSize;
	public Color32 OutlineColor = new Color32(0, 0, 0, 255);
	public bool Shadow;
	public Color32 ShadowColor = new Color32(0, 0, 0, 255);
	public Vector2 ShadowOffset = new Vector2(1f, -1f);
	public bool ShowGradient;
	public Color32 BottomColor = new Color32(255, 255, 255, 255);
	public Color32 BackgroundColor = new Color32(255, 255, 255, 255);

	protected internal override string Describe() { return " \"" + text + "\""; }
}

[Serializable]
public class dfButton : dfControl
{
	[SerializeField] protected string text = "";
	[SerializeField] protected float textScale = 1f;
	[SerializeField] protected dfFontBase font;
	[SerializeField] protected dfLabel label;

	public string Text { get { return text; } set { text = value ?? ""; } }
	public float TextScale { get { return textScale; } set { textScale = Mathf.Max(0.1f, value); } }
	public dfFontBase Font { get { return font; } set { font = value; } }

	/// <summary>The child label that shows the text, in the game's form; the first child label when none is set.</summary>
	public dfLabel Label
	{
		get { return label != null ? label : (label = Controls.Find(c => c is dfLabel) as dfLabel); }
		set { label = value; }
	}

	public string BackgroundSprite;
	public Color32 TextColor = new Color32(255, 255, 255, 255);
	public Color32 PressedTextColor = new Color32(255, 255, 255, 255);
	public Color32 NormalBackgroundColor = new Color32(255, 255, 255, 255);
	public Color32 HoverBackgroundColor = new Color32(255, 255, 255, 255);
	public Color32 PressedBackgroundColor = new Color32(255, 255, 255, 255);
	public Color32 FocusBackgroundColor = new Color32(255, 255, 255, 255);
	public Color32 BgSpriteColor = new Color32(255, 255, 255, 255);
	public Color32 BgPressedSpriteColor = new Color32(255, 255, 255, 255);
	public Color32 BgSpriteDisabledColor = new Color32(255, 255, 255, 255);
	public bool UseDefaultClickSound = true;

	protected internal override string Describe()
	{
		return (string.IsNullOrEmpty(Text) ? "" : " \"" + Text + "\"") + (string.IsNullOrEmpty(BackgroundSprite) ? "" : " [" + BackgroundSprite + "]");
	}
}

[Serializable]
public class dfSprite : dfControl
{
	[SerializeField] protected string spriteName;

	public string SpriteName { get { return spriteName; } set { spriteName = value; } }
	public dfAtlas Atlas;
	public dfSpriteFlip Flip;

	protected internal override string Describe() { return " [" + spriteName + "]"; }
}

/// <summary>
/// Draws nothing: the nine-slice drawing of Daikon Forge's dfSlicedSprite is absent, and only
/// dfSprite's stored fields remain.
/// </summary>
public class dfSlicedSprite : dfSprite { }

/// <summary>
/// Likewise, no tiled drawing happens here.
/// </summary>
public class dfTiledSprite : dfSprite { }

/// <summary>
/// Likewise, no radial fill is drawn here.
/// </summary>
public class dfRadialSprite : dfSprite { }

[Serializable]
public class dfTextureSprite : dfControl
{
	public Texture Texture;
	public Material Material;

	/// <summary>The dialog the texture was loaded for (the game's addition).</summary>
	[NonSerialized] public object BFDialog;

	protected internal override string Describe() { return " [" + (Texture != null ? Texture.name : "") + "]"; }
}

[Serializable]
public class dfPanel : dfControl
{
	public string BackgroundSprite;
	public Color32 BackgroundColor = new Color32(255, 255, 255, 255);
	public bool ClipChildren;
}

[Serializable]
public class dfProgressBar : dfControl
{
	[SerializeField] protected float value, minValue, maxValue = 1f;

	public float MinValue { get { return minValue; } set { minValue = value; Value = this.value; } }
	public float MaxValue { get { return maxValue; } set { maxValue = value; Value = this.value; } }
	/// <summary>
	/// Clamps and stores only; Daikon Forge's bar also raises ValueChanged and redraws when the
	/// value changes.
	/// </summary>
	public float Value { get { return value; } set { this.value = Mathf.Max(minValue, Mathf.Min(maxValue, value)); } }
	public Color32 ProgressColor = new Color32(255, 255, 255, 255);

	protected internal override string Describe() { return " = " + value + "/" + maxValue; }
}

[Serializable]
public class dfTextbox : dfControl
{
	[SerializeField] protected string text = "";
	[SerializeField] protected int maxLength = 1024;

	public event PropertyChangedEventHandler<string> TextChanged, TextSubmitted;

	public string Text
	{
		get { return text; }
		set
		{
			value = value ?? "";
			if (value.Length > maxLength) value = value.Substring(0, maxLength);
			if (value == text) return;
			text = value;
			TextChanged?.Invoke(this, value);
		}
	}

	public int MaxLength { get { return maxLength; } set { maxLength = Math.Max(0, value); Text = text; } }
	public TextAlignment TextAlignment;
	public float TextScale = 1f;
	public dfFontBase Font;

	/// <summary>A user typing into the box: the text is replaced (and clipped to MaxLength), then Enter submits it.</summary>
	public void EnterText(string value)
	{
		Text = value;
		TextSubmitted?.Invoke(this, text);
	}

	protected internal override string Describe() { return " [input \"" + text + "\"]"; }
}
