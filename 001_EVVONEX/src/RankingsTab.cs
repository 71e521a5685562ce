/*
 * One tab of a rankings dialog, holding its button, label and list of RankingsDialog.Data, exposed
 * to script as "tab_button", "tab_label" and "data". It has no default object to fall back on.
 * ScriptGet throws for any other key, while ScriptIsSet and ScriptTryGet return false.
 */
using System.Collections.Generic;
using EVVONEX.Core.BFScript;
using UnityEngine;

public class RankingsTab : MonoBehaviour, IScriptInspectable
{
  public dfButton TabButton;
  public dfLabel TabLabel;
  public List<RankingsDialog.Data> Data;

  public object ScriptGet(object key_)
  {
    string str = key_ != null ? key_.ToString() : null;
    if (str != null)
    {
      switch (str)
      {
        case "data":
          return (object) Data;
        case "tab_button":
          return (object) TabButton;
        case "tab_label":
          return (object) TabLabel;
      }
    }
    // A null key or an unknown key ends here, and the message holds the key's text or "<null>".
    throw new System.ArgumentException(key_ != null ? key_.ToString() : "<null>");
  }

  public bool ScriptIsSet(object key_)
  {
    string str = key_ != null ? key_.ToString() : null;
    if (str != null)
    {
      switch (str)
      {
        case "data":
          return true;
        case "tab_button":
          return true;
        case "tab_label":
          return true;
      }
    }
    return false;
  }

  public bool ScriptTryGet(object key_, out object result_)
  {
    string str = key_ != null ? key_.ToString() : null;
    if (str != null)
    {
      switch (str)
      {
        case "data":
          result_ = (object) Data;
          return true;
        case "tab_button":
          result_ = (object) TabButton;
          return true;
        case "tab_label":
          result_ = (object) TabLabel;
          return true;
      }
    }
    // Unknown and null keys leave result_ null rather than throwing.
    result_ = null;
    return false;
  }
}
