/*
 * Fills an achievement toast from a proto widget's initializer. The "achievement" param is
 * required, while the "message", "sound" and "icon" args take precedence over the achievement's
 * own display params. It then writes both labels, shows the icon as either a sprite or a texture,
 * and finally plays the sound. Protos that are not widgets are ignored.
 */
using System;
using System.Linq;
using System.Diagnostics;
using EVVONEX.Core;
using EVVONEX.Core.BFScript;
using EVVONEX.PELMEVEL.ProtoData;
using EVVONEX.PELMEVEL.RPG;
using UnityEngine;
using BFScript = EVVONEX.Core.BFScript;

public class AchievementToaster : MonoBehaviour, IInitFromProtoControl
{
    public dfLabel TitleLabel;
    public dfLabel AchievementNameLabel;
    public dfSprite Icon;
    public dfTextureSprite Texture;
    /// <summary>
    /// Set from the "sound" arg during init and read by PlayNoise, so it has to be assigned before
    /// that call.
    /// </summary>
    string _sound;

    void IInitFromProtoControl.InitFromProtoControl(ProtoControl proto_, BFScript.IScriptInspectable context_)
    {
        var proto = proto_ as ProtoWidget;
        if (proto != null)
        {
            var initer = proto.GetInitializer(context_);
            var protoAchievement = initer.Param<ProtoAchievement>("achievement");

            if (protoAchievement == null)
            {
                UnityEngine.Debug.LogError("Achievement toaster created with null achievement data!");
                return;
            }

            // args can override everything
            var message = initer.Param<string>("message") ?? string.Empty;
            _sound = initer.Param<string>("sound");
            var icon = initer.Param<string>("icon");

            BFScript.Expression expr;
            // The achievement's "display_image" is only used when no icon arg was given. If it
            // evaluates to an empty string, both icon widgets end up hidden.
            if (icon == null && protoAchievement.Params.TryGetValue("display_image", out expr))
                icon = expr.EvaluateAs<string>(context_, string.Empty);

            // search the params for a title
            string title;
            // The "title" param is evaluated in the init context, with the achievement's Name as
            // the fallback.
            if (protoAchievement.Params.TryGetValue("title", out expr))
                title = expr.EvaluateAs<string>(context_, string.Empty);
            else
                title = protoAchievement.Name;
            
            // TitleLabel shows the message arg, or nothing when that arg is absent.
            GuiHelper.SetText(TitleLabel, message);
            GuiHelper.SetText(AchievementNameLabel, title);

            if (!icon.IsNullOrEmpty())
            {
                // A "/" in the name is our clue that it's a texture
                var isSprite = !icon.Contains("/");

                // Only one of the two widgets stays active. For example, "UI/Foo" goes to the
                // texture and "star" goes to the sprite.
                GuiHelper.SetActive(Icon, isSprite);
                GuiHelper.SetActive(Texture, !isSprite);

                if (isSprite && Icon != null)
                    Icon.SpriteName = icon;
                else if (Texture != null)
                    GuiHelper.LoadTexture(Texture, icon);
            }
            else
            {
                GuiHelper.SetActive(Icon, false);
                GuiHelper.SetActive(Texture, false);
            }

            PlayNoise();
        }
    }


    /// <summary>
    /// Does nothing when no sound name was passed or the name is empty.
    /// </summary>
    void PlayNoise()
    {
        if (!_sound.IsNullOrEmpty())
            BFAudioManager.PlaySound(_sound);
    }

}
