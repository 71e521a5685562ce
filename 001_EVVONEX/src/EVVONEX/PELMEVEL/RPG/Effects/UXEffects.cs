/*
 * Holds the script effects that act on UX objects: animation, attaching, tap-box fitting, spawning
 * and tweening. UXTargetEffect resolves the acted-on object from "target" or the context's "this",
 * maps UX objects, components and GameObjects to a GameObject, and builds the completion action
 * that lets a paused script go on. The subclasses call base.Serialize and base.Deserialize first,
 * so "Target" and the Effect members travel with every one of them. AnimationEffect and
 * TweenEffect can hold a script: the first adds a timed WaitTask to the context's "task_manager",
 * the second releases its hold from the tween's completion callback through Hold.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using EVVONEX.Core;
using EVVONEX.Core.BFScript;
using EVVONEX.Core.Math;
using EVVONEX.Core.Serialization;
using EVVONEX.Core.Tasks;
using EVVONEX.Core.Values;
using EVVONEX.PELMEVEL.ProtoData;
using UnityEngine;

namespace EVVONEX.PELMEVEL.RPG.Effects
{
	/// <summary>
	/// Base of the effects that act on a UX object: the "target" attribute, or the context's
	/// "this".
	/// </summary>
	public abstract class UXTargetEffect : Effect, IBFSerializable, IBFSerializablePackageID
	{
		[ProtoSchema("@target", Parse.As.Type)]
		public Expression Target;

		string IBFSerializablePackageID.PackageID { get { return null; } }

		public override void Serialize(IBFMemberSerializer serializer_)
		{
			base.Serialize(serializer_);
			if (Target != null) serializer_.SerializeMember("Target", Target);
		}

		public override void Deserialize(byte version_, string member_, object value_)
		{
			if (member_ == "Target") Target = (Expression)value_;
			else base.Deserialize(version_, member_, value_);
		}

		/// <summary>
		/// Falls back to the context's "this" when Target yields nothing. A null result throws
		/// unless Target is an OptionalExpression; callers must then accept null, and each subclass
		/// either returns early or throws its own error.
		/// </summary>
		protected object GetTarget(IScriptInspectable context_)
		{
			var target = Target.EvaluateOrGet<object>(context_, "this");
			if (target == null && !(Target is OptionalExpression)) throw new InvalidOperationException("Unable to find target: " + Target);
			return target;
		}

		/// <summary>
		/// The GameObject of a UX object, a component or a GameObject; null for anything else.
		/// </summary>
		public static GameObject ToGameObject(object value_)
		{
			// ScriptableUXObject is tested first, so a UX object maps to its own GameObject; then
			// a Component maps to its gameObject, and anything that is neither, including a plain
			// GameObject, goes through the final as-cast.
			var ux = value_ as ScriptableUXObject;
			if (ux != null) return ux.GameObject;
			var component = value_ as Component;
			return component != null ? component.gameObject : value_ as GameObject;
		}

		/// <summary>
		/// Holds the context's serial task manager (when there is one) until the returned action
		/// runs, then queues effects_.
		/// </summary>
		protected System.Action Hold(IScriptInspectable context_, List<Effect> effects_)
		{
			// The wait action is taken now, when the effect starts, so the hold is in place for
			// the whole tween.
			var wait = MessageBoxEffect.Wait(this, context_);
			return () => {
				// Effects are queued before the hold is released, so they are already waiting when
				// the task manager moves on.
				effects_.QueueAll(context_);
				wait();
			};
		}
	}

	/// <summary>
	/// Script effect "animation": plays the named animation on the UX object, blending over blend
	/// seconds, from time (its start by default); with wait the script holds for its length.
	/// </summary>
	[ProtoName("animation")]
	public class AnimationEffect : UXTargetEffect
	{
		[ProtoSchema("@name", Parse.As.Type)]
		public Expression Name;

		[ProtoSchema("@blend", Parse.As.Type)]
		public Expression Blend;

		[ProtoSchema("@time", Parse.As.Type)]
		public Expression Time;

		[ProtoSchema("@restart", Parse.As.Type)]
		public Expression Restart;

		[ProtoSchema("@wait", Parse.As.Type)]
		public Expression Wait;

		public override void Serialize(IBFMemberSerializer serializer_)
		{
			base.Serialize(serializer_);
			if (Name != null) serializer_.SerializeMember("Name", Name);
			if (Blend != null) serializer_.SerializeMember("Blend", Blend);
			if (Time != null) serializer_.SerializeMember("Time", Time);
			if (Restart != null) serializer_.SerializeMember("Restart", Restart);
			if (Wait != null) serializer_.SerializeMember("Wait", Wait);
		}

		public override void Deserialize(byte version_, string member_, object value_)
		{
			switch (member_)
			{
				case "Name": Name = (Expression)value_; break;
				case "Blend": Blend = (Expression)value_; break;
				case "Time": Time = (Expression)value_; break;
				case "Restart": Restart = (Expression)value_; break;
				case "Wait": Wait = (Expression)value_; break;
				default: base.Deserialize(version_, member_, value_); break;
			}
		}

		public override void Execute(IScriptInspectable context_)
		{
			base.Execute(context_);
			// A target that is not a ScriptableUXObject, including an optional target that
			// resolved to null, makes the effect do nothing.
			var ux = GetTarget(context_) as ScriptableUXObject;
			if (ux == null) return;
			var name = Name.EvaluateAs<string>(context_);
			// Defaults when an attribute is absent: blend 0, time -1 and restart false.
			ux.PlayAnimation(name, Blend.EvaluateAs(context_, FixedPointNumber.Zero), Time.EvaluateAs(context_, FixedPointNumber.NegativeOne), Restart.EvaluateAs(context_, false));

			var tasks = context_.ScriptGetAs<ITaskManager>("task_manager");
			// Waiting needs both a "task_manager" in the context and wait evaluating true; without
			// a task manager the animation plays and the script goes on at once.
			if (tasks != null && Wait.EvaluateAs(context_, false))
			{
				var wait = WaitTask.Get(this);
				// The hold lasts the animation's length in seconds; a length of 1.5 gives a
				// 1.5-second WaitTask.
				wait.Duration = TimeSpan.FromSeconds(ux.GetAnimationDuration(name).ToDouble());
				tasks.Add(wait);
			}
		}
	}

	/// <summary>
	/// Script effect "attach": the opposite of "detach". The object follows the "to" object (at
	/// its attach point "at"): through its ObjectTracker when it has one, otherwise as a child.
	/// </summary>
	[ProtoName("attach")]
	public class AttachEffect : UXTargetEffect
	{
		[ProtoSchema("@to", Parse.As.Type)]
		public Expression To;

		[ProtoSchema("@at", Parse.As.Type)]
		public Expression At;

		public override void Serialize(IBFMemberSerializer serializer_)
		{
			base.Serialize(serializer_);
			if (To != null) serializer_.SerializeMember("To", To);
			if (At != null) serializer_.SerializeMember("At", At);
		}

		public override void Deserialize(byte version_, string member_, object value_)
		{
			switch (member_)
			{
				case "To": To = (Expression)value_; break;
				case "At": At = (Expression)value_; break;
				default: base.Deserialize(version_, member_, value_); break;
			}
		}

		public override void Execute(IScriptInspectable context_)
		{
			base.Execute(context_);
			var target = ToGameObject(GetTarget(context_));
			var to = To.EvaluateAs<object>(context_);
			var ux = to as ScriptableUXObject;
			GameObject parent;
			// The attach point is used only when "to" is a ScriptableUXObject with an attachment
			// under the At name (an empty string when At is absent); otherwise the "to" object's
			// own GameObject is the parent.
			if (ux == null || !ux.Attachments.TryGetValue(At.EvaluateAs(context_, string.Empty), out parent)) parent = ToGameObject(to);
			// Both ends must resolve to GameObjects; an optional target that resolved to null also
			// ends here with the exception.
			if (target == null || parent == null) throw new InvalidOperationException("Unable to attach " + Target + " to " + To);

			var tracker = target.GetComponent<ObjectTracker>();
			// An ObjectTracker on the target is pointed at the parent instead, and the transform
			// hierarchy is left as it is.
			if (tracker != null) tracker.target = parent;
			else target.transform.parent = parent.transform;
		}
	}

	/// <summary>
	/// Script effect "update_box_collider": fits the UX object's tap box to its model (restore
	/// puts the original box back).
	/// </summary>
	[ProtoName("update_box_collider")]
	public class UpdateBoxCollliderEffect : UXTargetEffect
	{
		[ProtoSchema("@restore", Parse.As.Type)]
		public Expression Restore;

		public override void Serialize(IBFMemberSerializer serializer_)
		{
			base.Serialize(serializer_);
			if (Restore != null) serializer_.SerializeMember("Restore", Restore);
		}

		public override void Deserialize(byte version_, string member_, object value_)
		{
			if (member_ == "Restore") Restore = (Expression)value_;
			else base.Deserialize(version_, member_, value_);
		}

		public override void Execute(IScriptInspectable context_)
		{
			base.Execute(context_);
			var ux = GetTarget(context_) as ScriptableUXObject;
			// Restore defaults to false, so the box is fitted to the model unless restore is set;
			// targets that are not UX objects are ignored.
			if (ux != null) ux.UpdateBoxCollider(Restore.EvaluateAs(context_, false));
		}
	}

	/// <summary>
	/// Script effect "spawn_ux": creates a UX object from a ProtoUX (or its name among the UX
	/// widgets) under the target UX object, or under the game's UX manager; the child effects run
	/// with "spawned" set to it.
	/// </summary>
	[ProtoName("spawn_ux")]
	public class SpawnUXEffect : UXTargetEffect
	{
		[ProtoSchema("@proto", Parse.As.Type)]
		public Expression Proto;

		[ProtoSchema("@*", Parse.As.Type)]
		public Dictionary<string, Expression> Params;

		[ProtoSchema(".*", Parse.As.Type)]
		public List<Effect> Effects;

		public override void Serialize(IBFMemberSerializer serializer_)
		{
			base.Serialize(serializer_);
			if (Proto != null) serializer_.SerializeMember("Proto", Proto);
			if (Params != null) serializer_.SerializeMember("Params", Params);
			if (Effects != null) serializer_.SerializeMember("Effects", Effects);
		}

		public override void Deserialize(byte version_, string member_, object value_)
		{
			switch (member_)
			{
				case "Proto": Proto = (Expression)value_; break;
				case "Params": Params = (Dictionary<string, Expression>)value_; break;
				case "Effects": Effects = (List<Effect>)value_; break;
				default: base.Deserialize(version_, member_, value_); break;
			}
		}

		public override void Execute(IScriptInspectable context_)
		{
			base.Execute(context_);
			var value = Proto.Evaluate(context_);
			// A ProtoUX result is used directly; otherwise the value is taken as a name and looked
			// up among the loaded UX widgets.
			var proto = value as ProtoUX ?? RPGData.LoadedData.UXWidgets.GetOrDefault(value as string);
			if (proto == null) throw new InvalidOperationException("Unable to find UX: " + Proto);

			// Unlike GetTarget, a missing parent does not throw: the new object goes under the
			// game's UX manager instead.
			var parent = Target.EvaluateOrGet<UXObject>(context_, "this");
			// Every other attribute is evaluated in the current context and passed to the new
			// object as its params.
			var @params = Params.Evaluate(context_);
			var spawned = parent != null ? new ScriptableUXObject(parent, proto, @params) : new ScriptableUXObject(EVVONEX.Hammer.Hammer.UX.Manager, proto, @params);
			if (Effects != null)
			{
				// The child context wraps the current one, so "spawned" is visible to the child
				// effects without being set in the caller's context.
				var context = new Context(context_);
				context.Set("spawned", spawned);
				// The child effects are queued, not run here, so they run after this effect has
				// returned.
				Effects.QueueAll(context);
			}
		}
	}

	/// <summary>
	/// Script effect "tween": eases the target's scale or rotation to a value, or a number from
	/// "from" (the value's own by default) to "to", writing each step into "value". The script
	/// holds until it ends, then the child effects are queued.
	/// </summary>
	[ProtoName("tween")]
	public class TweenEffect : UXTargetEffect
	{
		[ProtoSchema("@value", Parse.As.Type)]
		public Expression Value;

		[ProtoSchema("@from", Parse.As.Type)]
		public Expression From;

		[ProtoSchema("@to", Parse.As.Type)]
		public Expression To;

		[ProtoSchema("@scale", Parse.As.Type)]
		public Expression Scale;

		[ProtoSchema("@rotation", Parse.As.Type)]
		public Expression Rotation;

		[ProtoSchema("@time", Parse.As.Type)]
		public Expression Time;

		[ProtoSchema("@delay", Parse.As.Type)]
		public Expression Delay;

		[ProtoSchema("@ease", Parse.As.Type)]
		public Expression Ease;

		[ProtoSchema(".*", Parse.As.Type)]
		public List<Effect> Effects;

		public override void Serialize(IBFMemberSerializer serializer_)
		{
			base.Serialize(serializer_);
			if (Value != null) serializer_.SerializeMember("Value", Value);
			if (From != null) serializer_.SerializeMember("From", From);
			if (To != null) serializer_.SerializeMember("To", To);
			if (Scale != null) serializer_.SerializeMember("Scale", Scale);
			if (Rotation != null) serializer_.SerializeMember("Rotation", Rotation);
			if (Time != null) serializer_.SerializeMember("Time", Time);
			if (Delay != null) serializer_.SerializeMember("Delay", Delay);
			if (Ease != null) serializer_.SerializeMember("Ease", Ease);
			if (Effects != null) serializer_.SerializeMember("Effects", Effects);
		}

		public override void Deserialize(byte version_, string member_, object value_)
		{
			switch (member_)
			{
				case "Value": Value = (Expression)value_; break;
				case "From": From = (Expression)value_; break;
				case "To": To = (Expression)value_; break;
				case "Scale": Scale = (Expression)value_; break;
				case "Rotation": Rotation = (Expression)value_; break;
				case "Time": Time = (Expression)value_; break;
				case "Delay": Delay = (Expression)value_; break;
				case "Ease": Ease = (Expression)value_; break;
				case "Effects": Effects = (List<Effect>)value_; break;
				default: base.Deserialize(version_, member_, value_); break;
			}
		}

		public override void Execute(IScriptInspectable context_)
		{
			base.Execute(context_);
			var host = ToGameObject(GetTarget(context_));
			if (host == null) return;

			iTween.EaseType ease;
			// The ease name is matched ignoring case; an absent ease or one that names no
			// iTween.EaseType gives easeOutExpo.
			if (!Enum.TryParse(Ease.EvaluateAs(context_, "easeOutExpo"), true, out ease)) ease = iTween.EaseType.easeOutExpo;
			// Time defaults to one second and delay to zero; iTween takes both as float seconds.
			Hashtable args = iTween.Hash(
				"time", (float)Time.EvaluateAs(context_, TimeSpan.FromSeconds(1)).TotalSeconds,
				"delay", (float)Delay.EvaluateAs(context_, TimeSpan.Zero).TotalSeconds,
				"easetype", ease,
				"oncomplete", Hold(context_, Effects));

			// Scale takes precedence over rotation, and either one over the value tween; only one
			// kind of tween is started.
			if (Scale != null)
			{
				args["scale"] = ToVector3(Scale.Evaluate(context_));
				iTween.ScaleTo(host, args);
			}
			else if (Rotation != null)
			{
				args["rotation"] = ToVector3(Rotation.Evaluate(context_));
				iTween.RotateTo(host, args);
			}
			else
			{
				var value = Value.EvaluateAs<ISettable>(context_);
				// Without "from", the start is read from the target value through IGettable; for
				// example a value at 3 tweened with to 10 runs from 3 to 10.
				var from = From != null ? From.Evaluate(context_) : (value as IGettable).Get();
				args["from"] = from.ToFixedPointNumber().ToFloat();
				args["to"] = To.Evaluate(context_).ToFixedPointNumber().ToFloat();
				// Each step's float is written back into the settable value as a FixedPointNumber;
				// the null check skips writing when Value yielded no ISettable.
				args["onupdate"] = (System.Action<float>)(v => { if (value != null) value.Set((FixedPointNumber)v); });
				iTween.ValueTo(host, args);
			}
		}

		private static Vector3 ToVector3(object value_)
		{
			// An FVector3 is converted; any other value must be a boxed Vector3, or the cast
			// throws InvalidCastException.
			return value_ is FVector3 ? ((FVector3)value_).ToVector3() : (Vector3)value_;
		}
	}
}
