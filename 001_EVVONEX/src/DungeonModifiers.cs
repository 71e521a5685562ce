/*
 * Holds integer modifier values by string key for a script system and shows each one in a UI panel
 * while its value is above one. Get creates one Modifier per key on first use. The Modifier is
 * bound to a label registered through SetOverride if there is one; otherwise it builds an entry
 * from the template prefab, using the key as its sprite. Each Modifier refreshes its text and
 * visibility from its value's change event. CleanUp unsubscribes these handlers, clears text,
 * destroys created entries and empties both maps.
 */
using EVVONEX;
using EVVONEX.Core;
using System;
using System.Collections.Generic;
using UnityEngine;

public class DungeonModifiers : MonoBehaviour, EVVONEX.Core.BFScript.IScriptInspectable
{
    public GameObject ModifierTemplate;
    public dfControl  ModifierPanel;

    public bool Tooltips;
    
    /// <summary>
    /// Created lazily by SetOverride, so it stays null until the first override is registered.
    /// </summary>
    private Dictionary<string, dfLabel> _overrides;
    private Dictionary<string, Modifier> _modifiers = new Dictionary<string, Modifier>();
    
    public object ScriptGet(object key_)
    {
        return Get(key_);
    }

    public bool ScriptIsSet(object key_)
    {
        return IsSet(key_);
    }

    public bool ScriptTryGet(object key_, out object result_)
    {
        return TryGet(key_, out result_);
    }

    public void SetOverride(string key_, dfLabel label_)
    {
        _overrides = _overrides ?? new Dictionary<string, dfLabel>();
        _overrides[key_] = label_;
    }

    public void CleanUp()
    {
        if (_modifiers != null)
        {
            foreach (var mod in _modifiers)
            {
                mod.Value.Clean();
            }
            // Emptying the cache lets the next Get build fresh modifiers, picking up overrides
            // registered since.
            _modifiers.Clear();
        }
        if (_overrides != null)
        {
            _overrides.Clear();
        }
    }
    
    public object Get(object key_)
    {
        if (!(key_ is string))
            throw new InvalidOperationException("!(key_ is string)");

        var key = key_.ToString();
        // The factory runs only once per key, so an override set after the first Get for that key
        // has no effect until CleanUp.
        var mod = _modifiers.GetOrCreate(key, () =>
        {
            Modifier result = null;
            var label = _overrides.GetOrDefault(key, null);

            if (label != null)
            {
                result = new Modifier(this, label);
            }
            else
            {
                result = new Modifier(this, key);
            }

            return result;
        });
        
        
        // Returns the ModifiedValue object rather than its current int, so callers act on the live
        // value whose changes drive Update.
        return mod.Value;
    }

    
    
    /// <summary>
    /// Every key counts as set, because Get creates entries on demand.
    /// </summary>
    public bool IsSet(object key_)
    {
        return true;
    }

    public bool TryGet(object key_, out object result_)
    {
        result_ = Get(key_);
        return true;
    }
    
    private class Modifier
    {
        private EVVONEX.Core.Values.ModifiedValue<int> _value;

        private dfLabel _label;
        private string  _sprite;

        private GameObject _modifierObject;
        private DynamicSprite _icon;
        private bool _percent;
        
        private DungeonModifiers _mods;
        
        public Modifier(DungeonModifiers mods_, string sprite_)
            : this(mods_)
        {
            // A key such as "gold%" gives sprite "gold" with percent display; every "%" is
            // stripped, but only a trailing one selects percent mode.
            _sprite  = sprite_.Replace("%", string.Empty);
            _percent = sprite_.EndsWith('%');
        }
        
        public Modifier(DungeonModifiers mods_, dfLabel label_)
            : this(mods_)
        {
            _label = label_;
        }
        
        private Modifier(DungeonModifiers mods_)
        {
            _mods  = mods_;
            _value = new EVVONEX.Core.Values.ModifiedValue<int>(1, "UX");
            _value.OnChange += Update;
        }

        public EVVONEX.Core.Values.ModifiedValue<int> Value
        {
            get { return _value; }
        }

        public void Clean()
        {
            GuiHelper.SetText(_label, string.Empty);
            _sprite = string.Empty;
            
            _value.OnChange -= Update;
            _label = null;
            _icon = null;
            Destroy(_modifierObject);
            _modifierObject = null;
        }

        private string GetModText(int value_)
        {
            // Value 2 shows as "200%" in percent mode and as "x2" otherwise.
            return _percent 
                ? "{0}%".Fmt(value_ * 100) 
                : "x{0}".Fmt(value_);
        }
        
        private void Update()
        {
            if (_mods != null)
            {
                int value = _value.Get();
                
                // A panel entry is built only the first time the value exceeds 1 and no label
                // exists yet; override modifiers reuse their own label.
                if (value > 1.0f && _label == null)
                {
                    dfControl obj = _mods.ModifierPanel.AddPrefab(_mods.ModifierTemplate);
                    _modifierObject = obj.gameObject;
                    _icon = obj.GetComponent<DynamicSprite>();
                    _label = obj.GetComponentInChildren<dfLabel>();

                    _icon.Sprite = _sprite;

                    GuiHelper.SetVisible(obj, true);
                
                    obj.IsInteractive     = _mods.Tooltips;
                    _label.IsInteractive  = false;
                    GuiHelper.SetVisible(_label, true);
                }
            
                GuiHelper.SetText(_label, GetModText(value));
                // Hides the label's parent whenever the value is 1 or lower, so the entry is kept
                // but no longer visible.
                GuiHelper.SetVisible(_label != null ? _label.Parent : null, value > 1);
            }
            else
            {
                _value.OnChange -= Update;
            }
        }
    }
}
