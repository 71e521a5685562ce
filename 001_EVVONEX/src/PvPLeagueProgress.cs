/*
 * Holds polling settings for a league-progress widget and exposes them read-only to script, beside
 * "game_object" and "ux". A widget set up from a proto control only records that fact. A widget
 * placed without one builds its own UX in Start from the "pvp_league_progress" UX definition. It
 * then registers itself in the UX context under that name before the base Start runs.
 */
using System.Collections.Generic;
using EVVONEX.Core;
using EVVONEX.Core.BFScript;
using EVVONEX.PELMEVEL.ProtoData;
using EVVONEX.PELMEVEL.RPG;
using EVVONEX.PELMEVEL.Sim;
using UnityEngine;

public class PvPLeagueProgress : BFWidget, IScriptInspectable
{
  /// <summary>
  /// Script reads these as boxed copies, so script code cannot change them through the keys below.
  /// </summary>
  public bool Poll = true;
  public float PollInterval = 30f;
  public float PollDelay = 0.0f;
  /// <summary>
  /// Set by InitFromProtoControl. Start reads it to decide whether it must build the UX itself.
  /// </summary>
  private bool _initializedFromProto;

  public object ScriptGet(object key_)
  {
    switch (key_ != null ? key_.ToString() : null)
    {
      case "game_object":
        return ScriptDefault;
      case "poll":
        return (object) Poll;
      case "poll_delay":
        return (object) PollDelay;
      case "poll_interval":
        return (object) PollInterval;
      case "ux":
        return UX;
      default:
        return ScriptDefault.AsScriptInspectable()?.ScriptGet(key_);
    }
  }

  public bool ScriptIsSet(object key_)
  {
    switch (key_ != null ? key_.ToString() : null)
    {
      case "game_object":
        return true;
      case "poll":
        return true;
      case "poll_delay":
        return true;
      case "poll_interval":
        return true;
      case "ux":
        return true;
      default:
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
      case "poll":
        result_ = (object) Poll;
        return true;
      case "poll_delay":
        result_ = (object) PollDelay;
        return true;
      case "poll_interval":
        result_ = (object) PollInterval;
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

  public override void InitFromProtoControl(ProtoControl protoControl_, IScriptInspectable context_)
  {
    base.InitFromProtoControl(protoControl_, context_);
    _initializedFromProto = true;
  }

  protected override void Start()
  {
    if (!_initializedFromProto)
    {
      // If no "pvp_league_progress" definition is loaded, GetOrDefault returns null and SetupUX
      // receives null.
      SetupUX(EVVONEX.Hammer.Hammer.UX.Context, HelperExtensions.GetOrDefault<string, ProtoUX>((IDictionary<string, ProtoUX>) RPGData.LoadedData.UXWidgets, "pvp_league_progress", (ProtoUX) null), null);
      // Registration happens before base.Start(), so the widget is already in the context when the
      // base start-up runs.
      UX.Context.Set("pvp_league_progress", (object) this);
    }
    base.Start();
  }
}
