/*
 * Resizes a UI panel to fit its contents when the effect runs, with optional padding. Control and
 * Pad are script expressions evaluated against the execution context, and Serialize and
 * Deserialize round-trip them under the member names "Control" and "Pad", handing every other name
 * to the base Effect.
 */
using System;

using EVVONEX.Core.BFScript;
using EVVONEX.Core.Serialization;

using UnityEngine;

namespace EVVONEX.PELMEVEL.ProtoData
{
    [ProtoName( "fit_to_contents" )]
    public class FitToContentsEffect : Effect, IBFSerializable, IBFSerializablePackageID
    {
        #region From Script

        [ProtoSchema( "@control", Parse.As.Type )]
        public Expression Control;

        [ProtoSchema( "@pad", Parse.As.Type )]
        public Expression Pad;

        #endregion 

        #region Serialization

        public byte VERSION { get { return 0; } }

        string IBFSerializablePackageID.PackageID { get { return null; } }

        public void Serialize( IBFMemberSerializer serializer_ )
        {
            base.Serialize( serializer_ );

            // Null members are not written, so after Deserialize they stay null and Execute falls
            // back to zero padding when Pad is absent.
            if ( Control != null ) serializer_.SerializeMember( "Control", Control );
            if ( Pad != null ) serializer_.SerializeMember( "Pad", Pad );
        }

        public void Deserialize( byte version_, string member_, object value_ )
        {
            switch ( member_ )
            {
                case "Control": Control = (Expression)value_; break;
                case "Pad": Pad = (Expression)value_; break;
                default: base.Deserialize( version_, member_, value_ ); break;
            }
        }

        #endregion

        #region Execution

        public override void Execute( IScriptInspectable context_ )
        {
            base.Execute( context_ );

            dfPanel foundControl = Control.EvaluateOrGet<dfPanel>( context_, "control" );
            if ( foundControl != null )
            {
                Vector2 pad = Vector2.zero;

                if ( Pad != null )
                {
                    object padObj = Pad.Evaluate( context_ );
                    // A single number pads both axes equally, so a Pad of 4 becomes (4, 4); any
                    // other value is passed to TryCastToType to obtain a Vector2.
                    if ( padObj.IsNumericValue() )
                    {
                        Int32 padI = padObj.CastToType<Int32>();
                        pad = new Vector2( padI, padI );
                    }
                    else
                    {
                        padObj.TryCastToType( out pad );
                    }
                }
                
                // The casts truncate toward zero, so a pad of (2.7, 3.9) reaches FitToContents as
                // 2 and 3.
                foundControl.FitToContents( (Int32)pad.x, (Int32)pad.y );
            }
        }

        #endregion
    }
}
