/*
 * Script effect named "show_rave" in proto data. On execution it runs the base Effect's Execute
 * and then calls Hammer.ShowRave. It has no members of its own, so its serialization part only
 * reports version 0 and a null package ID.
 */
using EVVONEX.Core.BFScript;
using EVVONEX.Core.Serialization;
using EVVONEX.PELMEVEL.ProtoData;
using EVVONEX.Hammer;

namespace EVVONEX.PELMEVEL.RPG.Effects
{
    [ProtoName("show_rave")]
    public class ShowRaveEffect : Effect, IBFSerializable, IBFSerializablePackageID
    {
        public ShowRaveEffect()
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

        #endregion IBFSerializable

        #region RPGEffect overrides

        public override void Execute(IScriptInspectable context_)
        {
            base.Execute(context_);
            EVVONEX.Hammer.Hammer.ShowRave();
        }

        #endregion RPGEffect overrides

    }
}
