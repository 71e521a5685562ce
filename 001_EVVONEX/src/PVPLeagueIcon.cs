/*
 * Shows a PvP league icon and its numeral label for one season and league index. Script code reads
 * and writes "league" and "season" through cached GetterSetter wrappers, and setting either
 * property redraws the widget through UpdateVisuals. Proto initialization loads both values,
 * defaulting to a null season and league 0. With no season set, the player's "pvp_season" object
 * supplies one, and with neither the control is hidden.
 */
using EVVONEX.Core.BFScript;
using EVVONEX.Core.Values;
using EVVONEX.Core;
using EVVONEX.PELMEVEL.ProtoData;
using EVVONEX.PELMEVEL.RPG;
using EVVONEX.PELMEVEL.Sim;
using UnityEngine;

public class PVPLeagueIcon : BFWidget, IScriptInspectable
{
  private GetterSetter<int> _League_GetterSetter;
  private GetterSetter<ProtoSimObject> _Season_GetterSetter;
  public DynamicSprite Icon;
  public dfLabel Text;
  private ProtoSimObject _season;
  private int _league;

  private GetterSetter<int> League_GetterSetter
  {
    // The wrapper is built on first use and then reused. Its setter casts the script value to int
    // and assigns the League property, so a script write also redraws the widget.
    get { return _League_GetterSetter ?? (_League_GetterSetter = new GetterSetter<int>(() => League, v => League = EVVONEX.Core.BFScript.Extensions.CastToType<int>((object) v), "UX", true)); }
  }

  private GetterSetter<ProtoSimObject> Season_GetterSetter
  {
    get { return _Season_GetterSetter ?? (_Season_GetterSetter = new GetterSetter<ProtoSimObject>(() => Season, v => Season = EVVONEX.Core.BFScript.Extensions.CastToType<ProtoSimObject>((object) v), "UX", true)); }
  }

  public object ScriptGet(object key_)
  {
    // Keys are matched by their ToString text, so any key object whose text matches works. A null
    // key goes to the default branch.
    switch (key_ != null ? key_.ToString() : null)
    {
      case "game_object":
        return ScriptDefault;
      case "league":
        return (object) League_GetterSetter;
      case "season":
        return (object) Season_GetterSetter;
      case "ux":
        return UX;
      default:
        // Unknown keys go to the default object; with none the result is null, as in ScriptIsSet
        // and ScriptTryGet.
        return ScriptDefault.AsScriptInspectable()?.ScriptGet(key_);
    }
  }

  public bool ScriptIsSet(object key_)
  {
    switch (key_ != null ? key_.ToString() : null)
    {
      case "game_object":
        return true;
      case "league":
        return true;
      case "season":
        return true;
      case "ux":
        return true;
      default:
        // Keys not listed above are answered by the default object when there is one.
        if (ScriptDefault != null)
          return ScriptDefault.AsScriptInspectable().ScriptIsSet(key_);
        return false;
    }
  }

  public bool ScriptTryGet(object key_, out object result_)
  {
    switch (key_ != null ? key_.ToString() : null)
    {
      case "game_object":
        result_ = ScriptDefault;
        return true;
      case "league":
        result_ = (object) League_GetterSetter;
        return true;
      case "season":
        result_ = (object) Season_GetterSetter;
        return true;
      case "ux":
        result_ = UX;
        return true;
      default:
        IScriptInspectable inspectable = ScriptDefault.AsScriptInspectable();
        if (inspectable != null)
          return inspectable.ScriptTryGet(key_, out result_);
        result_ = null;
        return false;
    }
  }

  public ProtoSimObject Season
  {
    get { return _season; }
    set
    {
      _season = value;
      UpdateVisuals();
    }
  }

  public int League
  {
    get { return _league; }
    set
    {
      _league = value;
      UpdateVisuals();
    }
  }

  public override void InitFromProtoControl(ProtoControl proto_, IScriptInspectable context_)
  {
    base.InitFromProtoControl(proto_, context_);
    ProtoWidget protoWidget = proto_ as ProtoWidget;
    if (protoWidget == null)
      return;
    ProtoWidget.Initializer initializer = protoWidget.GetInitializer(context_);
    // Setting the fields rather than the properties skips two redraws. The single UpdateVisuals
    // call below then draws with both values in place.
    _season = initializer.Param<ProtoSimObject>("season", (ProtoSimObject) null);
    _league = initializer.Param<int>("league", 0);
    UpdateVisuals();
  }

  private void UpdateVisuals()
  {
    // The control that is shown or hidden is found through this widget's own "control" script key,
    // and it may be null.
    dfControl dfControl = BFScriptInspectableExtensions.ScriptGetAs<dfControl>(this, "control", (dfControl) null);
    ProtoSimObject protoSimObject = _season;
    if (protoSimObject == null)
    {
      // A null season falls back to the current player's "pvp_season" sim object and uses its
      // proto.
      SimObject simObject = BFScriptInspectableExtensions.ScriptGetAs<SimObject>(EVVONEX.Hammer.Hammer.UX.RPGSim.Player, "pvp_season", (SimObject) null);
      if (simObject != null)
        protoSimObject = simObject.Proto;
    }
    if (protoSimObject != null)
    {
      // Both lookups pass the same league index. For League = 2, "get_group" with 2 returns the
      // object whose "icon" names the sprite, and "get_league_numeral" with 2 gives the label
      // text.
      object scriptSelf = BFScriptInspectableExtensions.ScriptInvoke((object) protoSimObject, (object) "get_group", new object[] { _league });
      Icon.SetSprite(BFScriptInspectableExtensions.ScriptGetAs<string>(scriptSelf, "icon", (string) null), false);
      GuiHelper.SetText(Text, (object) BFScriptInspectableExtensions.ScriptInvoke<string>((object) protoSimObject, (object) "get_league_numeral", new object[] { _league }));
      GuiHelper.SetVisible(dfControl, true);
    }
    else
      GuiHelper.SetVisible(dfControl, false);
  }
}
