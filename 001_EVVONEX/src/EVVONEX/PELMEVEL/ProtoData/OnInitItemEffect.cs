/*
 * Attaches script effects to a scroll panel's item-initialisation event. Execute resolves the
 * BFScrollPanel expression and, when a panel is found, subscribes the Effects list as a
 * two-argument action whose arguments the effects see as "item" and "data". Serialization stores
 * both members by name and passes unknown names to the base Effect.
 */
using System;
using System.Collections.Generic;

using EVVONEX.Core;
using EVVONEX.Core.BFScript;
using EVVONEX.Core.Serialization;

using UnityEngine;

namespace EVVONEX.PELMEVEL.ProtoData
{
    [ProtoName( "on_init_item" )]
    public class OnInitItemEffect : Effect, IBFSerializable, IBFSerializablePackageID
    {
        #region From Script

        [ProtoSchema( "@bf_scroll_panel", Parse.As.Type )]
        public Expression BFScrollPanel;

        [ProtoSchema( ".*", Parse.As.Type )]
        public List<Effect> Effects;

        #endregion

        #region Serialization

        public byte VERSION { get { return 0; } }

        string IBFSerializablePackageID.PackageID { get { return null; } }

        public void Serialize( IBFMemberSerializer serializer_ )
        {
            base.Serialize( serializer_ );

            if ( BFScrollPanel != null ) serializer_.SerializeMember( "BFScrollPanel", BFScrollPanel );
            if ( Effects != null ) serializer_.SerializeMember( "Effects", Effects );
        }

        public void Deserialize( byte version_, string member_, object value_ )
        {
            switch ( member_ )
            {
                case "BFScrollPanel": BFScrollPanel = (Expression)value_; break;
                case "Effects": Effects = (List<Effect>)value_; break;
                default: base.Deserialize( version_, member_, value_ ); break;
            }
        }

        #endregion 

        #region Execution

        public override void Execute( IScriptInspectable context_ )
        {
            base.Execute( context_ );

            BFScrollPanel scrollPanel = BFScrollPanel.EvaluateAs<BFScrollPanel>( context_ );
            if ( scrollPanel != null )
            {
                // Subscription uses +=, so each Execute against the same panel adds another
                // handler and the effects then run once per subscription.
                scrollPanel.OnInitItem += Effects.ToAction<GameObject, object>(context_, "item", "data");
            }
            else if ( !( BFScrollPanel is OptionalExpression ) )
            {
                throw new InvalidOperationException( "Unable to find bf_scroll_panel: {0}".Fmt( BFScrollPanel ) );
            }
        }

        #endregion
    }
}
