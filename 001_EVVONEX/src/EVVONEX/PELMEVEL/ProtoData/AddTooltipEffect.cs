/*
 * Runs the base effect, evaluates the To expression to a dfControl in the script context, and
 * attaches Tooltip to it. Both fields are saved and restored by member name, alongside the base
 * Effect's members.
 */
using EVVONEX.Core;
using EVVONEX.Core.BFScript;
using EVVONEX.Core.Serialization;
using UnityEngine;

namespace EVVONEX.PELMEVEL.ProtoData
{
    [ ProtoName( "add_tooltip", "remove_tooltip" ) ]
    public class AddTooltipEffect : Effect, IBFSerializable, IBFSerializablePackageID
    {
        [ ProtoSchema( "@to", Parse.As.Type ) ]
        public Expression       To;

        [ ProtoSchema( ".tooltip", Parse.As.Type ) ]
        public ProtoTooltip     Tooltip;

        #region Serialization

        public byte         VERSION { get { return 0; } }

        string IBFSerializablePackageID.    PackageID { get { return null; } }
        
        /// <summary>
        /// Base members are written first. A null field is skipped rather than written, so after
        /// loading it stays null.
        /// </summary>
        public void Serialize(IBFMemberSerializer serializer_)
        {
            base.Serialize(serializer_);

            if( this.To != null )               serializer_.SerializeMember( "To", this.To, null, false );
            if( this.Tooltip != null )          serializer_.SerializeMember( "Tooltip", this.Tooltip, null, false );
        }

        /// <summary>
        /// The case labels must match the names Serialize writes. Any other name falls through to
        /// the base class so inherited members still load.
        /// </summary>
        public void Deserialize( byte version_, string member_, object value_ )
        {
            switch(member_) {
                case "To":                  this.To = (Expression)value_; break;
                case "Tooltip":             this.Tooltip = (ProtoTooltip)value_; break;
                default:
                    base.Deserialize( version_, member_, value_ );
                    break;
            }
        }
        #endregion

        public override void Execute( IScriptInspectable context_ )
        {
            base.Execute( context_ );

            // A missing control is tolerated only when To is an OptionalExpression; otherwise this
            // throws with the expression's text.
            var     to = this.To.EvaluateAs<dfControl>( context_ );

            // 'to' is a dfControl, a UnityEngine.Object, so != is Unity's null check: a destroyed
            // control counts as missing, not only a null reference.
            if( to != null ) Tooltip.AddTooltip( to, context_ );
            else if( !(this.To is OptionalExpression) ) throw new System.InvalidOperationException( "Unable to find 'to' ({0})".Fmt( this.To ) ) ;
        }
    }
}
