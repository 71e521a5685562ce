/*
 * Shows a character's icon using the current proto of the "rpg_char" param from a proto widget's
 * initializer. A proto that is not a widget leaves the icon untouched.
 */
using UnityEngine;
using EVVONEX.Core;
using EVVONEX.PELMEVEL.ProtoData;
using EVVONEX.PELMEVEL.RPG;
using BFScript = EVVONEX.Core.BFScript;

public class TokenToaster : MonoBehaviour, IInitFromProtoControl
{
    public CharacterIconBox CharacterIcon;

    void IInitFromProtoControl.InitFromProtoControl(ProtoControl proto_, BFScript.IScriptInspectable context_)
    {
        var proto = proto_ as ProtoWidget;
        if (proto != null)
        {
            var initer = proto.GetInitializer(context_);

            var rpgChar = initer.Param<RPGCharacter>("rpg_char");
            CharacterIcon.InitLight( rpgChar.CurrentProto );
        }
    }
}
