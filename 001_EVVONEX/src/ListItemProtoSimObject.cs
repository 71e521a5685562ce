/*
 * One selectable row in a list: SetProto fills it from a proto's display name and UX, while
 * SetDataSimple fills it from plain strings. A click is passed to OnClicked, and IsSelected shows
 * or hides the selection mark.
 */
using System;
using UnityEngine;
using EVVONEX.PELMEVEL.RPG;

/// <summary>
/// A selectable list row for one proto (or a plain entry): icon, name, description and a
/// selection mark.
/// </summary>
[RequireComponent(typeof(dfPanel))]
public class ListItemProtoSimObject : MonoBehaviour
{
    public dfPanel TemplatePanel;
    public dfTextureSprite Icon;
    public dfLabel NameLabel;
    public dfLabel DescriptionLabel;
    public dfSprite SelectedSprite;

    bool _selected;

    /// <summary>
    /// Stays null for a row filled through SetDataSimple with no proto.
    /// </summary>
    public ProtoSimObject Proto { get; private set; }
    public Action<ListItemProtoSimObject> OnClicked;

    public bool IsSelected
    {
        get { return _selected; }
        set
        {
            // Only the flag and the sprite change, so whoever owns the rows must clear the
            // previous selection.
            _selected = value;
            GuiHelper.SetVisible(SelectedSprite, value);
        }
    }

    public void SetProto(ProtoSimObject proto_)
    {
        var ux = proto_.UX;
        // A proto without UX gets an empty description and no icon.
        SetDataSimple(proto_.GetDisplayName(), ux != null ? (string)ux.Description : string.Empty, ux != null ? ux.Icon : string.Empty, proto_);
    }

    public void SetDataSimple(string name_, string description_, string icon_, ProtoSimObject proto_)
    {
        Proto = proto_;
        GuiHelper.SetText(NameLabel, name_);
        GuiHelper.SetText(DescriptionLabel, description_);
        // An empty icon hides the sprite and skips the texture load.
        GuiHelper.SetVisible(Icon, !string.IsNullOrEmpty(icon_));
        if (Icon != null && !string.IsNullOrEmpty(icon_))
            GuiHelper.LoadTexture(Icon, icon_);
    }

    public void OnClick(dfControl control_, dfMouseEventArgs args_)
    {
        // With no OnClicked set the event is not marked used and is left to other handlers.
        if (OnClicked != null)
        {
            OnClicked(this);
            args_.Use();
        }
    }
}
