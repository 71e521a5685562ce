using System;
using EVVONEX.Core.Math.Easing;
using EVVONEX.Core.Values;
using UnityEngine;
using Ease = EVVONEX.Core.Math.Easing.Ease;
#if !UI_INSPECT
using EVVONEX.Core.BFScript;
#else
using EVVONEX.Core.BFScript.Shim;
#endif
using EVVONEX.PELMEVEL.ProtoData;

public class BFProgressBar : BFWidget, IScriptInspectable
{
	// data
	public dfProgressBar FrontBar, BackBar;
	public Color32 FillColor = Color.black, BarColor = Color.blue, UpColor = Color.green, DownColor = Color.red; // colors
	public dfPanel FX;
	public float Delay = 0.0f, TargetSpeed = 200.0f, ValueSpeed = 100.0f, MinValue = 0.0f, MaxValue = 100.0f; // data

	// script data
	private float _targetValue; // target value clamped by bounds
	[HideInInspector]
	public float TargetValue
	{
		get { return _targetValue; }
		set
		{
			value = Mathf.Clamp(value, MinValue, MaxValue);
			if (Animating && ((_targetValue > _currentValue) != (value > _currentValue))) // target value has crossed back past the current value
			{
				Animating = false;
			}
			_targetValue = value;
		} // set
	} // TargetValue
	private GetterSetter<float> _TargetValue_GetterSetter;
	private GetterSetter<float> TargetValue_GetterSetter
	{
		get { return _TargetValue_GetterSetter ?? (_TargetValue_GetterSetter = new GetterSetter<float>(() => TargetValue,
			(v) => { TargetValue = v.CastToType<float>(); }, "UX", strictSet_: false)); }
	} // TargetValue_GetterSetter
	private float _currentValue; // current value clamped by bounds
	[HideInInspector]
	public float CurrentValue
	{
		get { return _currentValue; }
		set
		{
			_targetValue = _currentValue = Mathf.Clamp(value, MinValue, MaxValue);
			if (_scriptCurrentValue != null) _scriptCurrentValue.OnChange.Invoke();
			Animating = false;
			GuiHelper.SetValue(FrontBar, CurrentValue);
		} // set
	} // CurrentValue
	private GetterSetter<float> _scriptCurrentValue;
	protected GetterSetter<float> ScriptCurrentValue
	{
		get { return _scriptCurrentValue ?? (_scriptCurrentValue = new GetterSetter<float>(() => CurrentValue, (f) => CurrentValue = f, "UX", strictSet_: false)); }
	} // ScriptCurrentValue
	private float _animationTime; // animation progress
	private BindableGetter<bool> _scriptAnimating;
	public bool Animating
	{
		get { return _animationTime != 0.0f; }
		private set
		{
			if (value)
			{
				if ((_animationTime != 0.0f) && (_scriptAnimating != null)) _scriptAnimating.OnChange.Invoke();
				_animationTime = Time.time;
			} // if
			else if (_animationTime != 0.0f)
			{
				if (_scriptAnimating != null) _scriptAnimating.OnChange.Invoke();
				GuiHelper.SetVisible(BackBar, false);
				_animationTime = 0.0f;
				if (_flash != null) _flash.SetActive(false);
				if (_bits != null) _bits.ScriptInspect("particle_system").ScriptSet("emit", false);
				_flash = _bits = null;
			} // else if
			GuiHelper.SetVisible(FrontBar, CurrentValue > MinValue);
		} // set
	} // Animating
	protected BindableGetter<bool> ScriptAnimating
	{
		get { return _scriptAnimating ?? (_scriptAnimating = new BindableGetter<bool>(() => Animating)); }
	} // ScriptAnimating
	private float _start, _duration; // local
	private GameObject _flash, _bits; // FX
	private int _barIdx; // local
	private dfProgressBar[] _bars = new dfProgressBar[2];
	public object ScriptGet(object key_)
	{
		switch (key_ == null ? null : (key_.ToString()))
		{
			case "animating":
				return ScriptAnimating;
			case "bar_color":
				return BarColor_GetterSetter;
			case "current_value":
				return ScriptCurrentValue;
			case "delay":
				return Delay_GetterSetter;
			case "down_color":
				return DownColor_GetterSetter;
			case "fill_color":
				return FillColor_GetterSetter;
			case "game_object":
				return ScriptDefault;
			case "max_value":
				return MaxValue_GetterSetter;
			case "min_value":
				return MinValue_GetterSetter;
			case "target_speed":
				return TargetSpeed_GetterSetter;
			case "target_value":
				return TargetValue_GetterSetter;
			case "up_color":
				return UpColor_GetterSetter;
			case "ux":
				return UX;
			case "value_speed":
				return ValueSpeed_GetterSetter;
		} // swtich
		return ScriptDefault.AsScriptInspectable()?.ScriptGet(key_);
	} // ScriptGet
	public bool ScriptIsSet(object key_)
	{
		switch (key_ == null ? null : (key_.ToString()))
		{
			case "animating":
				return true;
			case "bar_color":
				return true;
			case "current_value":
				return true;
			case "delay":
				return true;
			case "down_color":
				return true;
			case "fill_color":
				return true;
			case "game_object":
				return true;
			case "max_value":
				return true;
			case "min_value":
				return true;
			case "target_speed":
				return true;
			case "target_value":
				return true;
			case "up_color":
				return true;
			case "ux":
				return true;
			case "value_speed":
				return true;
		} // switch
		return (ScriptDefault != null) && ScriptDefault.AsScriptInspectable().ScriptIsSet(key_);
	} // ScriptIsSet
	public bool ScriptTryGet(object key_, out object result_)
	{
		switch (key_ == null ? null : (key_.ToString()))
		{
			case "animating":
				result_ = (ScriptAnimating);
				return true;
			case "bar_color":
				result_ = (BarColor_GetterSetter);
				return true;
			case "current_value":
				result_ = (ScriptCurrentValue);
				return true;
			case "delay":
				result_ = (Delay_GetterSetter);
				return true;
			case "down_color":
				result_ = (DownColor_GetterSetter);
				return true;
			case "fill_color":
				result_ = (FillColor_GetterSetter);
				return true;
			case "game_object":
				result_ = (ScriptDefault);
				return true;
			case "max_value":
				result_ = (MaxValue_GetterSetter);
				return true;
			case "min_value":
				result_ = (MinValue_GetterSetter);
				return true;
			case "target_speed":
				result_ = (TargetSpeed_GetterSetter);
				return true;
			case "target_value":
				result_ = (TargetValue_GetterSetter);
				return true;
			case "up_color":
				result_ = (UpColor_GetterSetter);
				return true;
			case "ux":
				result_ = (UX);
				return true;
			case "value_speed":
				result_ = (ValueSpeed_GetterSetter);
				return true;
		} // switch
		IScriptInspectable scriptDefault;
		if ((scriptDefault = ScriptDefault.AsScriptInspectable()) != null)
		{
			return scriptDefault.ScriptTryGet(key_, out result_);
		} // if
		result_ = null;
		return false;
	} // ScriptTryGet
	private Color32GetterSetter _FillColor_GetterSetter;
	private Color32GetterSetter FillColor_GetterSetter
	{
		get
		{
			if (_FillColor_GetterSetter == null)
			{
				_FillColor_GetterSetter = new Color32GetterSetter(
					() => FillColor,
					(v) => { FillColor = v.CastToType<Color32>(); },
					"UX",
					strict_: false
				);
				_FillColor_GetterSetter.OnChange += UpdateColors;
			} // if
			return _FillColor_GetterSetter;
		}
	} // FillColor_GetterSetter
	private Color32GetterSetter _BarColor_GetterSetter;
	private Color32GetterSetter BarColor_GetterSetter
	{
		get
		{
			if (_BarColor_GetterSetter == null)
			{
				_BarColor_GetterSetter = new Color32GetterSetter(
					() => BarColor,
					(v) => { BarColor = v.CastToType<Color32>(); },
					"UX",
					strict_: false
				);
				_BarColor_GetterSetter.OnChange += UpdateColors;
			} // if
			return _BarColor_GetterSetter;
		}
	} // BarColor_GetterSetter
	private Color32GetterSetter _UpColor_GetterSetter;
	private Color32GetterSetter UpColor_GetterSetter
	{
		get
		{
			if (_UpColor_GetterSetter == null)
			{
				_UpColor_GetterSetter = new Color32GetterSetter(
					() => UpColor,
					(v) => { UpColor = v.CastToType<Color32>(); },
					"UX",
					strict_: false
				);
				_UpColor_GetterSetter.OnChange += UpdateColors;
			} // if
			return _UpColor_GetterSetter;
		}
	} // UpColor_GetterSetter
	private Color32GetterSetter _DownColor_GetterSetter;
	private Color32GetterSetter DownColor_GetterSetter
	{
		get
		{
			if (_DownColor_GetterSetter == null)
			{
				_DownColor_GetterSetter = new Color32GetterSetter(
					() => DownColor,
					(v) => { DownColor = v.CastToType<Color32>(); },
					"UX",
					strict_: false
				);
				_DownColor_GetterSetter.OnChange += UpdateColors;
			} // if
			return _DownColor_GetterSetter;
		}
	} // DownColor_GetterSetter
	private GetterSetter<float> _ValueSpeed_GetterSetter;
	private GetterSetter<float> ValueSpeed_GetterSetter
	{
		get
		{
			return _ValueSpeed_GetterSetter ?? (_ValueSpeed_GetterSetter = new GetterSetter<float>(
				() => ValueSpeed,
				(v) => { ValueSpeed = v.CastToType<float>(); },
				"UX",
				strictSet_: false
			));
		}
	} // ValueSpeed_GetterSetter
	private GetterSetter<float> _TargetSpeed_GetterSetter;
	private GetterSetter<float> TargetSpeed_GetterSetter
	{
		get
		{
			return _TargetSpeed_GetterSetter ?? (_TargetSpeed_GetterSetter = new GetterSetter<float>(
				() => TargetSpeed,
				(v) => { TargetSpeed = v.CastToType<float>(); },
				"UX",
				strictSet_: false
			));
		}
	} // TargetSpeed_GetterSetter
	private GetterSetter<float> _Delay_GetterSetter;
	private GetterSetter<float> Delay_GetterSetter
	{
		get
		{
			return _Delay_GetterSetter ?? (_Delay_GetterSetter = new GetterSetter<float>(
				() => Delay,
				(v) => { Delay = v.CastToType<float>(); },
				"UX",
				strictSet_: false
			));
		}
	} // Delay_GetterSetter
	private GetterSetter<float> _MaxValue_GetterSetter;
	private GetterSetter<float> MaxValue_GetterSetter
	{
		get
		{
			if (_MaxValue_GetterSetter == null)
			{
				_MaxValue_GetterSetter = new GetterSetter<float>(
					() => MaxValue,
					(v) => { MaxValue = v.CastToType<float>(); },
					"UX",
					strictSet_: false
				);
				_MaxValue_GetterSetter.OnChange += UpdateBounds;
			} // if
			return _MaxValue_GetterSetter;
		}
	} // MaxValue_GetterSetter
	private GetterSetter<float> _MinValue_GetterSetter;
	private GetterSetter<float> MinValue_GetterSetter
	{
		get
		{
			if (_MinValue_GetterSetter == null)
			{
				_MinValue_GetterSetter = new GetterSetter<float>(
					() => MinValue,
					(v) => { MinValue = v.CastToType<float>(); },
					"UX",
					strictSet_: false
				);
				_MinValue_GetterSetter.OnChange += UpdateBounds;
			} // if
			return _MinValue_GetterSetter;
		}
	} // MinValue_GetterSetter
	// end script data	

	public override void InitFromProtoControl(ProtoControl proto_, IScriptInspectable context_) // called in Start, hook point to read prototype
	{
		base.InitFromProtoControl(proto_, context_);
		ProtoWidget w;
		if ((w = proto_ as ProtoWidget) != null)
		{
			var i = w.GetInitializer(context_);
			BarColor = i.Param<Color32>("bar_color", BarColor);
			UpColor = i.Param<Color32>("up_color", i.Param<Color32>("delta_color", UpColor));
			DownColor = i.Param<Color32>("down_color", i.Param<Color32>("delta_color", DownColor));
			TargetSpeed = i.Param<float>("target_speed", i.Param<float>("speed", TargetSpeed));
			Delay = i.Param<float>("delay", Delay);
			ValueSpeed = i.Param<float>("value_speed", i.Param<float>("speed", ValueSpeed));
			MinValue = i.Param<float>("min", MinValue);
			MaxValue = i.Param<float>("max", MaxValue);
			CurrentValue = Mathf.Clamp(i.Param<float>("value", CurrentValue), MinValue, MaxValue);
		} // if
	} // InitFromProtoControl

	private void UpdateColors()
	{
		FrontBar.ProgressColor = BarColor; // set bar color
		if (TargetValue > CurrentValue)
		{
			BackBar.ProgressColor = UpColor;
		} // if
		else if (TargetValue < CurrentValue)
		{
			BackBar.ProgressColor = DownColor;
		} // else if
	} // UpdateColors

	private void UpdateBounds()
	{
		float p = FrontBar.Value/(FrontBar.MaxValue - FrontBar.MinValue);
		FrontBar.MinValue = MinValue; // set bottom bound
		FrontBar.MaxValue = MaxValue; // set upper bound
		GuiHelper.SetValue(FrontBar, Mathf.Lerp(MinValue, MaxValue, p)); // set front bar value
		p = BackBar.Value/(BackBar.MaxValue - BackBar.MinValue);
		BackBar.MinValue = MinValue; // set bottom bound
		BackBar.MaxValue = MaxValue; // set upper bound
		GuiHelper.SetValue(BackBar, Mathf.Lerp(MinValue, MaxValue, p)); // set back bar value
	} // UpdateBounds

	protected override void Start()
	{
		base.Start(); // standard behavior

		UpdateBounds();
		UpdateColors();

		GuiHelper.SetVisible(BackBar, false); // back bar invisible by default
		GuiHelper.SetValue(FrontBar, CurrentValue); // set current value

		GuiHelper.SetVisible(FrontBar, CurrentValue > MinValue); // show progress bar if needed
	} // Start

	private void ToggleActive(GameObject obj_)
	{
		obj_.SetActive(false);
		obj_.SetActive(true);
	} // ToggleActive

	private void Update()
	{
		if (TargetValue != CurrentValue)
		{ // behind
			if (!Animating)
			{ // begin animation
				_start = CurrentValue; // remember start value
				_duration = TargetSpeed > 0.0f ? Mathf.Abs(TargetValue - _start)/TargetSpeed : 0.0f; // remember duration
				bool b = TargetValue > CurrentValue;
				_barIdx = 0; // reset current bar
				_bars[0] = b ? BackBar : FrontBar;
				_bars[1] = b ? FrontBar : BackBar;
				BackBar.ProgressColor = b ? UpColor : DownColor;
				GuiHelper.SetValue(BackBar, _start); // set back bar value
				GuiHelper.SetVisible(BackBar, true);  // make back bar visible
				if (FX != null)
				{ // if has FX
					GameObject directionFx = FX.GetNamedChild(b ? "Up" : "Down");
					_flash = directionFx.GetNamedChild("Flash").GetNamedChild("FX");
					_bits = directionFx.GetNamedChild("Bits").GetNamedChild("FX");
					ToggleActive(_flash);
				} // if
				Animating = true;
			} // if
			else
			{ // animation running
				dfProgressBar bar = _bars[_barIdx];
				float t = (Time.time - _animationTime);
				if (t <= _duration)
				{ // animation phase
					float p = Mathf.Clamp((t)/(_duration), 0.0f, 1.0f);
					p = (float)Ease.Quadratic.InOut(p); // ease it
					float v = Mathf.Lerp(_start, TargetValue, p);
					if (_barIdx == 1)
					{
						_currentValue = v; // do not clamp yet
						if (_scriptCurrentValue != null) _scriptCurrentValue.OnChange.Invoke();
					} // if
					GuiHelper.SetValue(bar, v); // set bar value
					GuiHelper.SetVisible(bar, (bar == BackBar) || bar.Value > MinValue);
					if (FX != null)
					{ // if has FX object
						FX.RelativePosition = new Vector2(
							bar.RelativePosition.x + bar.Width*(bar.Value/(bar.MaxValue - bar.MinValue)),
							bar.RelativePosition.y + bar.Height/2.0f
						);
					} // if
				} // if
				else
				{ // end phase
					if (_barIdx == 0)
					{
						GuiHelper.SetValue(bar, TargetValue); // set front bar to value
						_animationTime = Time.time + Delay; // reset start time
						_duration = ValueSpeed > 0.0f ? Mathf.Abs(TargetValue - _start)/ValueSpeed : 0.0f; // remember duration
						_barIdx = 1;  // set index to front bar
						if (FX != null)
						{ // if have FX
							_flash.SetActive(false);
							_bits.ScriptInspect("particle_system").ScriptSet("emit", true); // burst!
						} // if
					} // if
					else
					{
						CurrentValue = TargetValue; // end animation by setting current to target
					} // else
				} // else
			} // else
		} // if
		else if (Animating)
		{ // not running
			Animating = false;
		} // else if
	} // Update
} // BFProgressBar
