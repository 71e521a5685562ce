/*
 * Turns named requests into simulation commands. NamedCommand looks up a ProtoCommand by Name in
 * the simulation's proto data. Before running it, it asks CanExecute and throws with the collected
 * reasons on refusal. The four subclasses after it only fix Name. DungeonCommand hands itself to
 * the dungeon of a DungeonSim, and ExecuteAbilityCommand carries an ability ID and target IDs
 * along that path. Each class writes its own members after its base's, and reading passes any
 * member name it does not know to the base.
 */
using System;
using System.Collections.Generic;
using EVVONEX.Core;
using EVVONEX.Core.BFScript;
using EVVONEX.Core.Localization;
using EVVONEX.Core.Serialization;
using EVVONEX.PELMEVEL.ProtoData;
using EVVONEX.PELMEVEL.Sim;

namespace EVVONEX.PELMEVEL.RPG
{
	/// <summary>
	/// Runs the simulation command of the proto data named Name (RPGSimCommands) with Params: its
	/// requirements and costs are checked, then it pays and runs; a refusal throws.
	/// </summary>
	public class NamedCommand : ActionCommand, IBFSerializable, IBFSerializablePackageID
	{
		public string Name;

		/// <summary>
		/// Called with the server's answer when the command went to the server; not saved.
		/// </summary>
		[NonSerialized]
		public System.Action<EVVONEX.Server.Response> OnResponse;

		public NamedCommand() : base(null)
		{
		}

		public NamedCommand(string name_) : base(null)
		{
			Name = name_;
		}

		public NamedCommand(string name_, Dictionary<string, object> params_) : base(params_)
		{
			Name = name_;
		}

		/// <summary>
		/// Params as name/value pairs, e.g. ("shop_purchase", "item_id", 12).
		/// </summary>
		public NamedCommand(string name_, params object[] params_) : this(name_, params_.ToNamedValues())
		{
		}

		string IBFSerializablePackageID.PackageID { get { return null; } }

		public new void Serialize(IBFMemberSerializer serializer_)
		{
			base.Serialize(serializer_);
			// A null Name writes no member, so reading such data back leaves Name null.
			if (Name != null) serializer_.SerializeMember("Name", Name);
		}

		public new void Deserialize(byte version_, string member_, object value_)
		{
			if (member_ == "Name") Name = (string)value_;
			else base.Deserialize(version_, member_, value_);
		}

		public ProtoCommand GetAction(Simulation sim_)
		{
			// GetOrDefault gives null for an unknown name; that is turned into an exception, so
			// callers never receive a null action.
			var act = sim_.ProtoData.RPGSimCommands.GetOrDefault(Name);
			if (act == null)
			{
				throw new InvalidOperationException("No sim command named '" + Name + "'");
			}
			return act;
		}

		public override void PreProcess(Simulation sim_)
		{
			// Hands the looked-up action to the two-argument PreProcess, so an unknown name
			// already fails here, before OnProcess.
			PreProcess(GetAction(sim_), sim_);
		}

		public override void OnProcess(Simulation sim_)
		{
			base.OnProcess(sim_);
			// The action is looked up again here rather than kept from PreProcess, so each step
			// finds it by Name in the current proto data.
			var act = GetAction(sim_);
			// Collects the reasons CanExecute gives; they are joined with newlines into the
			// exception message, so two reasons become two lines.
			var why = new List<LocalizedString>();
			if (!act.CanExecute(sim_.Context, Params, why))
			{
				throw new InvalidOperationException(string.Format("Failed Executing NamedCommand '{0}'. {1}", Name, why.Join("\n")));
			}
			// Runs only after CanExecute passed, with the same Params and the simulation's
			// Context.
			act.Execute(sim_, sim_.Context, Params);
		}

		public override string ToString()
		{
			return base.ToString() + string.Format(" Name:'{0}' Params: {1}", Name, LiteralExpression.Print(Params));
		}
	}

	/// <summary>
	/// The named commands the client sends by their own type.
	/// </summary>
	public class StartDungeonCommand : NamedCommand
	{
		public StartDungeonCommand() : base("start_dungeon") { }
		public StartDungeonCommand(Dictionary<string, object> params_) : base("start_dungeon", params_) { }
	}

	public class SetDungeonDefendersCommand : NamedCommand
	{
		public SetDungeonDefendersCommand() : base("set_dungeon_defenders") { }
		public SetDungeonDefendersCommand(Dictionary<string, object> params_) : base("set_dungeon_defenders", params_) { }
	}

	public class SetSocialHeroCommand : NamedCommand
	{
		public SetSocialHeroCommand() : base("set_social_hero") { }
		public SetSocialHeroCommand(Dictionary<string, object> params_) : base("set_social_hero", params_) { }
	}

	public class SetTeamCommand : NamedCommand
	{
		public SetTeamCommand() : base("set_team") { }
		public SetTeamCommand(Dictionary<string, object> params_) : base("set_team", params_) { }
	}

	/// <summary>
	/// A command run by a dungeon simulation's dungeon.
	/// </summary>
	public abstract class DungeonCommand : UserCommand
	{
		public override void OnProcess(Simulation sim_)
		{
			// The cast requires a DungeonSim; in any other simulation it throws
			// InvalidCastException before the dungeon is reached.
			base.OnProcess(sim_);
			((DungeonSim)sim_).Dungeon.ProcessCommand(this);
		}
	}

	/// <summary>
	/// Executes the ability AbilityID on the objects TargetIDs.
	/// </summary>
	public class ExecuteAbilityCommand : DungeonCommand, IBFSerializable, IBFSerializablePackageID
	{
		public int AbilityID;
		/// <summary>
		/// Starts empty, so a default-built command writes an empty list; the two-argument
		/// constructor replaces it with the caller's list as given.
		/// </summary>
		public List<int> TargetIDs = new List<int>();

		public ExecuteAbilityCommand()
		{
		}

		public ExecuteAbilityCommand(int abilityID_, List<int> targetIDs_)
		{
			AbilityID = abilityID_;
			TargetIDs = targetIDs_;
		}

		string IBFSerializablePackageID.PackageID { get { return null; } }

		public new void Serialize(IBFMemberSerializer serializer_)
		{
			base.Serialize(serializer_);
			serializer_.SerializeMember("AbilityID", AbilityID);
			serializer_.SerializeMember("TargetIDs", TargetIDs);
		}

		public new void Deserialize(byte version_, string member_, object value_)
		{
			switch (member_)
			{
				case "AbilityID": AbilityID = Convert.ToInt32(value_); break;
				// The cast requires the read value to already be a List<int>; any other list type
				// throws.
				case "TargetIDs": TargetIDs = (List<int>)value_; break;
				default: base.Deserialize(version_, member_, value_); break;
			}
		}
	}
}
