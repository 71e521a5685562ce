/*
 * Effect that evaluates its script expressions for a simulation, a dungeon definition, a team,
 * chosen consumables and extra parameters, asks the simulation to generate a dungeon from them,
 * and then queues its nested effects. The nested effects are queued with a new context that wraps
 * the caller's and holds the result under "generated_dungeon". Serialize writes each non-null
 * member under a name that Deserialize maps back to the same field, and unknown names go to the
 * base Effect.
 */
#define BF_CODE_GENERATOR

using EVVONEX;
using EVVONEX.Core.BFScript;
using EVVONEX.Core.Serialization;
using EVVONEX.PELMEVEL.ProtoData;
using EVVONEX.PELMEVEL.RPG;
using EVVONEX.PELMEVEL.RPG.Generated;
using System.Collections.Generic;
using UnityEngine;

namespace EVVONEX.PELMEVEL.RPG.Effects
{
	
	
	
	
    [ProtoName(new string[] {
                "generate_dungeon"})]
    public class GenerateDungeonEffect : Effect, IBFSerializable, IBFSerializablePackageID
    {
		
        [ProtoSchema("sim", Parse.As.Type)]
        public Expression Sim = null;
		
        [ProtoSchema("dungeon", Parse.As.Type)]
        public Expression Dungeon = null;
		
        [ProtoSchema("team", Parse.As.Type)]
        public Expression Team = null;

		[ProtoSchema("selected_consumables", Parse.As.Type)]
		public Expression SelectedConsumables = null;

		// Keyed parameter expressions; Execute evaluates them into a name-to-value dictionary and
		// merges ParamsExp into it before generation.
		[ProtoSchema("@*", Parse.As.Type)]
        public Dictionary<string, Expression> Params = null;

        [ProtoSchema("@params", Parse.As.Type)]
        public Expression ParamsExp = null;
		
        [ProtoSchema(".*", Parse.As.Type)]
        public List<Effect> InnerEffects = null;

        // Returns null here and version 0 below.
        [BFScriptHide()]
        string IBFSerializablePackageID.PackageID
        {
            get
            {
                return null;
            }
        }
		
        [BFScriptHide()]
        public byte VERSION
        {
            get
            {
                return 0;
            }
        }
		
        // Null members are skipped, so they come back null after a round trip; each string name
        // must match a case label in Deserialize.
        public void Serialize(IBFMemberSerializer serializer_)
        {
            base.Serialize(serializer_);
            if ((this.Sim != null))
            {
                serializer_.SerializeMember("Sim", this.Sim, null, false);
            }
            if ((this.Dungeon != null))
            {
                serializer_.SerializeMember("Dungeon", this.Dungeon, null, false);
            }
            if ((this.Team != null))
            {
                serializer_.SerializeMember("Team", this.Team, null, false);
            }
			if ((this.SelectedConsumables != null))
			{
				serializer_.SerializeMember("SelectedConsumables", this.SelectedConsumables, null, false);
			}
			if ((this.Params != null))
            {
                serializer_.SerializeMember("Params", this.Params, null, false);
            }
            if ((this.ParamsExp != null))
            {
                serializer_.SerializeMember("ParamsExp", this.ParamsExp, null, false);
            }
            if ((this.InnerEffects != null))
            {
                serializer_.SerializeMember("InnerEffects", this.InnerEffects, null, false);
            }
        }

        // A recognised member is cast to its field type and the method returns at once; any other
        // name falls through to base.Deserialize.
        public void Deserialize(byte version_, string member_, object value_)
        {
            switch (member_)
            {
                case "Sim":
                    this.Sim = ((Expression)(value_));
                    return;
                case "Dungeon":
                    this.Dungeon = ((Expression)(value_));
                    return;
                case "Team":
                    this.Team = ((Expression)(value_));
                    return;
                case "SelectedConsumables":
                    this.SelectedConsumables = ((Expression)(value_));
                    return;
                case "Params":
                    this.Params = ((Dictionary<string, Expression>)(value_));
                    return;
                case "ParamsExp":
                    this.ParamsExp = ((Expression)(value_));
                    return;
                case "InnerEffects":
                    this.InnerEffects = ((List<Effect>)(value_));
                    return;
            }
            base.Deserialize(version_, member_, value_);
        }

        public override void Execute(IScriptInspectable context_)
        {
            // The base effect runs first, before any expression is evaluated.
            base.Execute(context_);
            // Unlike the other expressions, this one is given the key "sim" along with the
            // context.
            RPGSim Sim = this.Sim.EvaluateOrGet<RPGSim>(context_, "sim");
            
            ProtoDungeon Dungeon = this.Dungeon.EvaluateAs<ProtoDungeon>(context_, null);
            
            // Team is optional: without a team expression, generation receives null rather than an
            // empty array.
            GeneratedCharacter[] Team = (this.Team != null ? this.Team.EvaluateAsArray<GeneratedCharacter>(context_) : null);

			List<string> selectedConsumables = this.SelectedConsumables.EvaluateAs<List<string>>(context_, null);

			// The keyed parameters and the ParamsExp result are combined into the single
			// dictionary that generation receives.
			Dictionary<string,object> paramValues = this.Params.Evaluate(context_).Merge(this.ParamsExp, context_);
			GeneratedDungeon generatedDungeon = Sim.GenerateDungeon(Dungeon, Team, paramValues, selectedConsumables);
            // This context is built around the caller's and carries the generated dungeon to the
            // nested effects.
            Context MyContext = new Context(new object[] {
                        context_});
            
            MyContext.Set("generated_dungeon", generatedDungeon);
            this.InnerEffects.QueueAll(MyContext, null);
        }
    }
}
