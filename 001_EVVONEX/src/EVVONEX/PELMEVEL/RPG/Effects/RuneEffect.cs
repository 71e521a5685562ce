using System.Collections.Generic;
using System.Linq;
using EVVONEX.Core;
using EVVONEX.Core.BFScript;
using EVVONEX.Core.Serialization;
using EVVONEX.Core.Values;
using EVVONEX.PELMEVEL.ProtoData;

namespace EVVONEX.PELMEVEL.RPG.Effects
{
    /// <summary>
    /// Script effect "rune": what the rune commands do to the player's runes (Player.Runes) and to the
    /// heroes' "runes" values (one entry per rune slot, null when empty). Op "slots" gives the hero in
    /// context ("this") its empty slots; "grant" adds a rune of Proto and Rarity; "equip" puts "rune_id" in its
    /// slot on the hero "rpg_char_id"; "unequip" takes it off; "break" removes "rune_ids"; "upgrade"
    /// raises "rune_id" a level ("rune_changed").
    /// </summary>
    [ProtoName("rune")]
    public class RuneEffect : Effect, IBFSerializable, IBFSerializablePackageID
    {
        [ProtoSchema("@op", Parse.As.Type)]
        public string Op;

        [ProtoSchema("@proto", Parse.As.Type)]
        public Expression Proto;

        [ProtoSchema("@rarity", Parse.As.Type)]
        public Expression Rarity;

        public byte VERSION { get { return 0; } }
        string IBFSerializablePackageID.PackageID { get { return null; } }

        public void Serialize(IBFMemberSerializer serializer_)
        {
            base.Serialize(serializer_);
            if (Op != null) serializer_.SerializeMember("Op", Op);
            if (Proto != null) serializer_.SerializeMember("Proto", Proto);
            if (Rarity != null) serializer_.SerializeMember("Rarity", Rarity);
        }

        public void Deserialize(byte version_, string member_, object value_)
        {
            switch (member_)
            {
                case "Op": Op = (string)value_; break;
                case "Proto": Proto = (Expression)value_; break;
                case "Rarity": Rarity = (Expression)value_; break;
                default: base.Deserialize(version_, member_, value_); break;
            }
        }

        public override void Execute(IScriptInspectable context_)
        {
            base.Execute(context_);

            var player = context_.ScriptGetAs<Player>("player");
            switch (Op)
            {
                case "slots":
                    var hero = context_.ScriptGetAs<RPGCharacter>("this");
                    hero.Values["runes"] = new VarValue(new List<Rune>(new Rune[hero.ProtoRPGCharacter.RuneSlots.Length]));
                    break;
                case "grant":
                    var id = player.Runes.Count > 0 ? player.Runes.Keys.Max() + 1 : 1;
                    player.Runes[id] = new Rune(player.Sim, new GeneratedRune { Id = id, Proto = Proto.EvaluateAs<ProtoRune>(context_), Rarity = Rarity.EvaluateAs<RuneRarity>(context_), Level = 1 });
                    break;
                case "equip":
                    var rune = player.Runes[context_.ScriptGetAs<int>("rune_id")];
                    var wearer = player.RPGCharacters[context_.ScriptGetAs<int>("rpg_char_id")];
                    Take(player, rune);
                    wearer.Runes[System.Array.IndexOf(wearer.ProtoRPGCharacter.RuneSlots, rune.Proto.Slot)] = rune;
                    break;
                case "unequip":
                    Take(player, player.Runes[context_.ScriptGetAs<int>("rune_id")]);
                    break;
                case "break":
                    foreach (var broken in context_.ScriptGetAs<List<int>>("rune_ids"))
                    {
                        Take(player, player.Runes[broken]);
                        player.Runes.Remove(broken);
                    }
                    break;
                case "upgrade":
                    var upgraded = player.Runes[context_.ScriptGetAs<int>("rune_id")];
                    upgraded.Level++;
                    player.Sim.Publish(new Core.Events.NamedEvent("rune_changed", "rune", new GeneratedRune(upgraded)));
                    break;
            }
        }

        /// <summary>The rune off the hero who wears it.</summary>
        static void Take(Player player_, Rune rune_)
        {
            var wearer = player_.GetRpgCharacterFromRune(rune_);
            if (wearer != null) wearer.Runes[wearer.Runes.FindIndex(r => r != null && r.Id == rune_.Id)] = null;
        }
    }

    /// <summary>
    /// Script effect "add": Amount added to the value Value names (a reward: an evo, a material, a currency); appended
    /// to a plain list (a dungeon's claimed_loot_ids); added to a set of protos (a title unlocked); a value holding a proto
    /// (a choice: the active title) takes Amount instead.
    /// </summary>
    [ProtoName("add")]
    public class AddEffect : Effect, IBFSerializable, IBFSerializablePackageID
    {
        [ProtoSchema("@value", Parse.As.Type)]
        public Expression Value;

        [ProtoSchema("@amount", Parse.As.Type)]
        public Expression Amount;

        public byte VERSION { get { return 0; } }
        string IBFSerializablePackageID.PackageID { get { return null; } }

        public void Serialize(IBFMemberSerializer serializer_)
        {
            base.Serialize(serializer_);
            if (Value != null) serializer_.SerializeMember("Value", Value);
            if (Amount != null) serializer_.SerializeMember("Amount", Amount);
        }

        public void Deserialize(byte version_, string member_, object value_)
        {
            switch (member_)
            {
                case "Value": Value = (Expression)value_; break;
                case "Amount": Amount = (Expression)value_; break;
                default: base.Deserialize(version_, member_, value_); break;
            }
        }

        public override void Execute(IScriptInspectable context_)
        {
            base.Execute(context_);

            var amount = Amount.Evaluate(context_);
            var target = Value.Evaluate(context_);
            var list = target as System.Collections.IList;
            if (list != null && !list.IsFixedSize && list.GetType().IsGenericType)
            {
                list.Add(amount.CastToType(list.GetType().GetGenericArguments()[0]));
                return;
            }
            var set = target.UnwrapGettable() as IPolymorphicCollection;
            if (set != null)
            {
                set.Add(amount);
                return;
            }
            var value = target as IValue ?? Value.EvaluateAs<IValue>(context_);
            if (value == null) throw new System.InvalidOperationException("add: " + Value + " is " + (target == null ? "null" : target.GetType().Name));
            value.Set(value.UnwrapGettable() is ProtoObject ? amount : ScriptFunctions.Add(value, amount));
        }
    }
}
