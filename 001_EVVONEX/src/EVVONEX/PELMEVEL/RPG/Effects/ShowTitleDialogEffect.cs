/*
 * Script effect used for both "show_title_dialog" and "hide_title_dialog". On execution it either
 * shows the title dialog with a tap-to-play flag or hides and unloads it, depending on
 * HideAndUnload. TapToPlay and HideAndUnload are written and read by name, and base Effect members
 * are left to the base class.
 */
using EVVONEX.Core.BFScript;
using EVVONEX.Core.Serialization;
using EVVONEX.PELMEVEL.ProtoData;
using EVVONEX.Hammer;

namespace EVVONEX.PELMEVEL.RPG.Effects
{
    [ProtoName("show_title_dialog", "hide_title_dialog")]
    public class ShowTitleDialogEffect : Effect, IBFSerializable, IBFSerializablePackageID
    {
        [ProtoSchema("@tap_to_play", Parse.As.Type)]
        public Expression TapToPlay;
        /// <summary>
        /// Selects the hide branch in Execute. False is the default, and a reload also gives false
        /// because Serialize writes this flag only when it is true.
        /// </summary>
        public bool HideAndUnload;

        public ShowTitleDialogEffect()
        {

        }

        #region IBFSerializable

        public byte VERSION
        {
            get
            {
                return 0;
            }
        }

        string IBFSerializablePackageID.PackageID
        {
            get
            {
                return null;
            }
        }

        public new void Serialize(IBFMemberSerializer serializer_)
        {
            base.Serialize(serializer_);
            if (TapToPlay != null)
            {
                serializer_.SerializeMember("TapToPlay", TapToPlay);
            }
            if (HideAndUnload)
            {
                serializer_.SerializeMember("HideAndUnload", HideAndUnload);
            }
        }

        public new void Deserialize(byte version_, string member_, object value_)
        {
            switch (member_)
            {
                case "TapToPlay":
                    TapToPlay = (Expression)value_;
                    break;

                case "HideAndUnload":
                    HideAndUnload = (bool)value_;
                    break;

                default:
                    base.Deserialize(version_, member_, value_);
                    break;
            }
        }

        #endregion IBFSerializable

        #region RPGEffect overrides

        public override void Execute(IScriptInspectable context_)
        {
            base.Execute(context_);

            // Evaluated whichever branch runs, with false as the fallback; the value reaches the
            // UI only when showing the dialog.
            bool tapToPlay = TapToPlay.EvaluateAs<bool>(context_, false);
            if (HideAndUnload)
            {
                UIManager.Instance.HideAndUnloadTitleDialog();
            }
            else
            {
                UIManager.Instance.ShowTitleDialog(tapToPlay);
            }
        }

        #endregion RPGEffect overrides

    }
}
