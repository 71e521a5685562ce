/*
 * Holds one node of an achievement tree: display text and images, a list of achievements, and
 * nested branch trees of the same type. Serialization writes the base members first and then only
 * the non-null fields, and deserialization routes each value by member name, passing unknown names
 * to the base class. Script access maps snake_case keys onto the same fields. Progress counts the
 * finished achievements plus the branches whose own progress is full, so it recurses through every
 * nested branch.
 */
using System;
using System.Collections.Generic;
using EVVONEX.Core.BFScript;
using EVVONEX.Core.Localization;
using EVVONEX.Core.Serialization;
using EVVONEX.PELMEVEL.RPG;
using EVVONEX.Hammer;
using JetBrains.Annotations;
using UnityEngine;

namespace EVVONEX.PELMEVEL.ProtoData;

public class ProtoAchievementsTree : ProtoObject, IBFSerializable, IBFSerializablePackageID, IScriptInspectable
{
	[ProtoSchema("title_string", Parse.As.Type)]
	public LocalizedString TitleString;

	[ProtoSchema("display_image", Parse.As.Type)]
	public string DisplayImage;

	[ProtoSchema("display_proto", Parse.As.Type)]
	public ProtoObject DisplayProto;

	[ProtoSchema("objective_string", Parse.As.Type)]
	public LocalizedString ObjectiveString;

	[ProtoSchema("header_title_string", Parse.As.Type)]
	public LocalizedString HeaderTitleString;

	[ProtoSchema("header_objective_string", Parse.As.Type)]
	public LocalizedString HeaderObjectiveString;

	[ProtoSchema("@achievements", Parse.As.Type)]
	public ProtoAchievement[] Achievements;

	[ProtoSchema(".values", Parse.As.Type)]
	public ProtoValueCollection Values;

	[ProtoSchema(".*", Parse.As.Type)]
	public List<ProtoAchievementsTree> Branches;

	public byte VERSION => 0;

	string IBFSerializablePackageID.PackageID => null;

	/// <summary>
	/// Member names written here must match the case labels in Deserialize; renaming one side alone
	/// would leave that field unset after a round trip.
	/// </summary>
	public void Serialize(IBFMemberSerializer serializer_)
	{
		base.Serialize(serializer_);
		if (TitleString != null)
		{
			serializer_.SerializeMember("TitleString", TitleString);
		}
		if (DisplayImage != null)
		{
			serializer_.SerializeMember("DisplayImage", DisplayImage);
		}
		if (DisplayProto != null)
		{
			serializer_.SerializeMember("DisplayProto", DisplayProto);
		}
		if (ObjectiveString != null)
		{
			serializer_.SerializeMember("ObjectiveString", ObjectiveString);
		}
		if (HeaderTitleString != null)
		{
			serializer_.SerializeMember("HeaderTitleString", HeaderTitleString);
		}
		if (HeaderObjectiveString != null)
		{
			serializer_.SerializeMember("HeaderObjectiveString", HeaderObjectiveString);
		}
		if (Achievements != null)
		{
			serializer_.SerializeMember("Achievements", Achievements);
		}
		if (Values != null)
		{
			serializer_.SerializeMember("Values", Values);
		}
		if (Branches != null)
		{
			serializer_.SerializeMember("Branches", Branches);
		}
	}

	/// <summary>
	/// A value whose type does not match its member's cast throws InvalidCastException. Names not
	/// listed here fall through to the base class, so base members still round-trip.
	/// </summary>
	public void Deserialize(byte version_, string member_, object value_)
	{
		switch (member_)
		{
		case "TitleString":
			TitleString = (LocalizedString)value_;
			break;
		case "DisplayImage":
			DisplayImage = (string)value_;
			break;
		case "DisplayProto":
			DisplayProto = (ProtoObject)value_;
			break;
		case "ObjectiveString":
			ObjectiveString = (LocalizedString)value_;
			break;
		case "HeaderTitleString":
			HeaderTitleString = (LocalizedString)value_;
			break;
		case "HeaderObjectiveString":
			HeaderObjectiveString = (LocalizedString)value_;
			break;
		case "Achievements":
			Achievements = (ProtoAchievement[])value_;
			break;
		case "Values":
			Values = (ProtoValueCollection)value_;
			break;
		case "Branches":
			Branches = (List<ProtoAchievementsTree>)value_;
			break;
		default:
			base.Deserialize(version_, member_, value_);
			break;
		}
	}

	/// <summary>
	/// Script keys are snake_case, unlike the serializer's member names. An unknown key throws
	/// ArgumentException with the key text, and a null key is reported as "&lt;null&gt;".
	/// </summary>
	public object ScriptGet(object key_)
	{
		switch (key_?.ToString())
		{
		case "title_string":
			return TitleString;
		case "display_image":
			return DisplayImage;
		case "display_proto":
			return DisplayProto;
		case "objective_string":
			return ObjectiveString;
		case "header_title_string":
			return HeaderTitleString;
		case "header_objective_string":
			return HeaderObjectiveString;
		case "achievements":
			return Achievements;
		case "values":
			return Values;
		case "branches":
			return Branches;
		default:
			throw new ArgumentException(key_?.ToString() ?? "<null>");
		}
	}

	/// <summary>
	/// This reports whether the key is recognised, not whether the field holds a value, so it
	/// returns true even for a null field.
	/// </summary>
	public bool ScriptIsSet(object key_)
	{
		switch (key_?.ToString())
		{
		case "title_string":
		case "display_image":
		case "display_proto":
		case "objective_string":
		case "header_title_string":
		case "header_objective_string":
		case "achievements":
		case "values":
		case "branches":
			return true;
		default:
			return false;
		}
	}

	/// <summary>
	/// As with ScriptIsSet, a known key returns true even when the field is null; only unknown or
	/// null keys return false.
	/// </summary>
	public bool ScriptTryGet(object key_, out object result_)
	{
		switch (key_?.ToString())
		{
		case "title_string":
			result_ = TitleString;
			return true;
		case "display_image":
			result_ = DisplayImage;
			return true;
		case "display_proto":
			result_ = DisplayProto;
			return true;
		case "objective_string":
			result_ = ObjectiveString;
			return true;
		case "header_title_string":
			result_ = HeaderTitleString;
			return true;
		case "header_objective_string":
			result_ = HeaderObjectiveString;
			return true;
		case "achievements":
			result_ = Achievements;
			return true;
		case "values":
			result_ = Values;
			return true;
		case "branches":
			result_ = Branches;
			return true;
		default:
			result_ = null;
			return false;
		}
	}

	public string GetTitleString()
	{
		return (string)TitleString;
	}

	public string GetObjectiveString()
	{
		return (string)ObjectiveString;
	}

	public string GetDisplayImageString()
	{
		return DisplayImage;
	}

	public ProtoObject GetDisplayImageProto()
	{
		return DisplayProto;
	}

	/// <summary>
	/// The denominator is the number of achievements plus the number of branches, and each branch
	/// counts once however large it is. For example, 3 achievements with 2 done, plus 2 branches
	/// with 1 full, gives 3 / 5.
	/// </summary>
	private void GetProgress(out int numerator, out int denominator)
	{
		int completed = 0;
		int total = 0;
		if (Achievements != null)
		{
			total += Achievements.Length;
			for (int i = 0; i < Achievements.Length; i++)
			{
				// An achievement counts as done when it is claimed, or when it is satisfied but
				// not ready to claim. Because of short-circuiting, "satisfied" and "claim_ready"
				// are evaluated only when "claimed" is false.
				if (Achievements[i].Values.ScriptInvoke<bool>("claimed", Hammer.Hammer.UX.Context, Achievements[i]) || (Achievements[i].Values.ScriptInvoke<bool>("satisfied", Hammer.Hammer.UX.Context, Achievements[i]) && !Achievements[i].Values.ScriptInvoke<bool>("claim_ready", Hammer.Hammer.UX.Context, Achievements[i])))
				{
					completed++;
				}
			}
		}
		if (Branches != null)
		{
			total += Branches.Count;
			foreach (ProtoAchievementsTree item in Branches)
			{
				// This recurses into the branch's own achievements and sub-branches, so the cost
				// grows with the size of the whole subtree.
				if (item.GetProgressPercentage() >= 1f)
				{
					completed++;
				}
			}
		}
		numerator = completed;
		denominator = total;
	}

	public string GetProgressString()
	{
		GetProgress(out var numerator, out var denominator);
		return $"{numerator} / {denominator}";
	}

	public float GetProgressPercentage()
	{
		GetProgress(out var numerator, out var denominator);
		// A node with no achievements and no branches divides 0 by 0, which yields NaN. NaN fails
		// the >= 1f test in a parent, so an empty branch never counts as complete.
		return (float)numerator / (float)denominator;
	}
}
