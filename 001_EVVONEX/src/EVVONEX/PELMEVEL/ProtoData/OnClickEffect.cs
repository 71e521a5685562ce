/*
 * Replaces a UI control's click handling with script-driven behaviour. On Execute, Control is
 * resolved to a dfControl and the publish, suppress and consume flags are evaluated once. Those
 * results and the context are captured in a closure assigned to ClickOverride, so a later change
 * in what the expressions would return has no effect until Execute runs again. Serialize and
 * Deserialize exchange the five script members by name and hand unknown names to the base Effect.
 */
using System;
using System.Collections.Generic;

using EVVONEX.Core.BFScript;
using EVVONEX.Core.Serialization;

namespace EVVONEX.PELMEVEL.ProtoData
{
    [ProtoName( "on_click" )]
    public class OnClickEffect : Effect, IBFSerializable, IBFSerializablePackageID
    {
        #region From Script

        [ProtoSchema( "@control", Parse.As.Type )]
        public Expression Control;

        [ProtoSchema( "@publish", Parse.As.Type )]
        public Expression Publish;

        [ProtoSchema( "@suppress", Parse.As.Type )]
        public Expression Suppress;

        [ProtoSchema( "@consume", Parse.As.Type )]
        public Expression Consume;

        [ProtoSchema( ".*", Parse.As.Type )]
        public List<Effect> Effects;

        #endregion

        #region Serialization

        public byte VERSION { get { return 0; } }

        string IBFSerializablePackageID.PackageID { get { return null; } }

        public void Serialize( IBFMemberSerializer serializer_ )
        {
            base.Serialize( serializer_ );

            if ( Control != null ) serializer_.SerializeMember( "Control", Control );
            if ( Publish != null ) serializer_.SerializeMember( "Publish", Publish );
            if ( Suppress != null ) serializer_.SerializeMember( "Suppress", Suppress );
            if ( Consume != null ) serializer_.SerializeMember( "Consume", Consume );
            if ( Effects != null ) serializer_.SerializeMember( "Effects", Effects );
        }

        public void Deserialize( byte version_, string member_, object value_ )
        {
            switch ( member_ )
            {
                case "Control": Control = (Expression)value_; break;
                case "Publish": Publish = (Expression)value_; break;
                case "Suppress": Suppress = (Expression)value_; break;
                case "Consume": Consume = (Expression)value_; break;
                case "Effects": Effects = (List<Effect>)value_; break;
                default: base.Deserialize( version_, member_, value_ ); break;
            }
        }

        #endregion

        #region Execution

        public override void Execute( IScriptInspectable context_ )
        {
            base.Execute( context_ );

            dfControl foundControl = Control.EvaluateOrGet<dfControl>(context_, "control");
            if ( foundControl != null )
            {
                // The second argument is the fallback value, so with no expressions set a click is
                // published, not suppressed and not consumed.
                bool publish = Publish.EvaluateAs<bool>( context_, true ),
                    suppress = Suppress.EvaluateAs<bool>( context_, false ),
                    consume = Consume.EvaluateAs<bool>( context_, false );

                // An override is installed only when a flag differs from those defaults or an
                // Effects list exists; for example, @publish set to false alone still installs an
                // override, and that override publishes nothing.
                if ( publish == false || suppress || consume || Effects != null )
                {
                    foundControl.IsInteractive = true;
                    foundControl.ClickOverride = ( dfMouseEventArgs args ) =>
                    {
                        DialogBase dialog = foundControl.GetDialog();
                        // Clicks already marked as used, or arriving while the owning dialog has
                        // input disabled, skip consume, publish and the effects, but the return
                        // value below still applies.
                        if ( args.Used == false && ( dialog == null || dialog.InputEnabled ) )
                        {
                            if ( consume ) args.Use();

                            if ( publish )
                                UIManager.PublishClickEvent( foundControl, new dfMouseEventArgs( foundControl ) { Position = foundControl.GetScreenRect().center } );

                            EffectHelperExtensions.QueueAll( Effects, context_ );
                        }

                        // Returns true unless suppress was set, whether or not the gated branch
                        // above ran.
                        return !suppress;
                    };
                }
                else
                {
                    // We reset the click override, in case we accidentally set it before to make use of dialog input enabled/disabled stuff.
                    foundControl.ClickOverride = null;
                }
            }
        }

        #endregion
    }
}
