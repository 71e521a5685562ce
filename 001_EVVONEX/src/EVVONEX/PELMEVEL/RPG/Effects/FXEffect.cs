/*
 * Starts and stops particle effects from scripts. StartFXEffect and StopFXEffect evaluate their
 * attributes and call a Handler, found through "@target" or the context's "fx_handler".
 * FXEffectHandler offers those same StartFX and StopFX calls for a ScriptableUXObject. It records
 * every start as a Running entry before the prefab loads, so a stop by id, by stop token or by a
 * finished wait can reach it at any time. Placement, looping and rate are applied once the
 * instance exists, and then the callback runs the nested effects.
 */
using System;
using System.Collections.Generic;
using EVVONEX.Core;
using EVVONEX.Core.BFScript;
using EVVONEX.Core.Math;
using EVVONEX.Core.Serialization;
using EVVONEX.Core.Tasks;
using EVVONEX.Core.Values;
using EVVONEX.PELMEVEL.ProtoData;
using EVVONEX.Unity;
using UnityEngine;

namespace EVVONEX.PELMEVEL.RPG.Effects
{
	/// <summary>
	/// Base of the particle effects "start_fx" and "stop_fx". What can show effects implements
	/// Handler and is found in the context under "fx_handler".
	/// </summary>
	public abstract class FXEffect : Effect, IBFSerializable, IBFSerializablePackageID
	{
		public const string HandlerName = "fx_handler";

		/// <summary>
		/// Once: the effect ends by itself (after its duration, or when its particles die out).
		/// Loop: it runs until stopped (or until its duration, when one is given).
		/// </summary>
		public enum Loop { Once, Loop }

		/// <summary>
		/// The two start overloads differ only in placement: an attach point name plus a follow
		/// flag, or a fixed world position. StopFX matches on the id given at start.
		/// </summary>
		public interface Handler
		{
			void StartFX(string id_, string fx_, string attach_, bool child_, Loop loop_, TimeSpan duration_, CallbackToken stopToken_, ITaskManager taskManager_, IBindable<FixedPointNumber> rate_, System.Action<object> callback_);
			void StartFX(string id_, string fx_, FVector3 position_, Loop loop_, TimeSpan duration_, CallbackToken stopToken_, ITaskManager taskManager_, IBindable<FixedPointNumber> rate_, System.Action<object> callback_);
			void StopFX(string id_, bool immediate_);
		}

		[ProtoSchema("@id", Parse.As.Type)]
		public Expression ID;

		[ProtoSchema("@target", Parse.As.Type)]
		public Expression Target;

		string IBFSerializablePackageID.PackageID { get { return null; } }

		public override void Serialize(IBFMemberSerializer serializer_)
		{
			base.Serialize(serializer_);
			if (ID != null) serializer_.SerializeMember("ID", ID);
			if (Target != null) serializer_.SerializeMember("Target", Target);
		}

		public override void Deserialize(byte version_, string member_, object value_)
		{
			switch (member_)
			{
				case "ID": ID = (Expression)value_; break;
				case "Target": Target = (Expression)value_; break;
				default: base.Deserialize(version_, member_, value_); break;
			}
		}

		protected Handler GetHandler(IScriptInspectable context_)
		{
			// Target is evaluated with HandlerName as the context key to fall back to.
			return Target.EvaluateOrGet<Handler>(context_, HandlerName);
		}
	}

	/// <summary>
	/// Script effect "start_fx": starts the named effect on the handler, at an attach point or at a
	/// position; the child effects run with "fx" set to the spawned object.
	/// </summary>
	[ProtoName("start_fx", "fx")]
	public class StartFXEffect : FXEffect
	{
		[ProtoSchema("@fx", Parse.As.Type)]
		public Expression FX;

		[ProtoSchema("@attach", Parse.As.Type)]
		public Expression Attach;

		[ProtoSchema("@child", Parse.As.Type)]
		public Expression Child;

		[ProtoSchema("@position", Parse.As.Type)]
		public Expression Position;

		[ProtoSchema("@loop", Parse.As.Type)]
		public Expression LoopExp;

		[ProtoSchema("@duration", Parse.As.Type)]
		public Expression Duration;

		[ProtoSchema("@rate", Parse.As.Type)]
		public Expression Rate;

		[ProtoSchema("@stop_token", Parse.As.Type)]
		public Expression StopToken;

		[ProtoSchema(".*", Parse.As.Type)]
		public List<Effect> Effects;

		public override void Serialize(IBFMemberSerializer serializer_)
		{
			base.Serialize(serializer_);
			if (FX != null) serializer_.SerializeMember("FX", FX);
			if (Attach != null) serializer_.SerializeMember("Attach", Attach);
			if (Child != null) serializer_.SerializeMember("Child", Child);
			if (Position != null) serializer_.SerializeMember("Position", Position);
			if (LoopExp != null) serializer_.SerializeMember("LoopExp", LoopExp);
			if (Duration != null) serializer_.SerializeMember("Duration", Duration);
			if (Rate != null) serializer_.SerializeMember("Rate", Rate);
			if (StopToken != null) serializer_.SerializeMember("StopToken", StopToken);
			if (Effects != null) serializer_.SerializeMember("Effects", Effects);
		}

		public override void Deserialize(byte version_, string member_, object value_)
		{
			switch (member_)
			{
				case "FX": FX = (Expression)value_; break;
				case "Attach": Attach = (Expression)value_; break;
				case "Child": Child = (Expression)value_; break;
				case "Position": Position = (Expression)value_; break;
				case "LoopExp": LoopExp = (Expression)value_; break;
				case "Duration": Duration = (Expression)value_; break;
				case "Rate": Rate = (Expression)value_; break;
				case "StopToken": StopToken = (Expression)value_; break;
				case "Effects": Effects = (List<Effect>)value_; break;
				default: base.Deserialize(version_, member_, value_); break;
			}
		}

		public override void Execute(IScriptInspectable context_)
		{
			base.Execute(context_);

			var handler = GetHandler(context_);
			// Without a handler nothing starts and no nested effects run.
			if (handler == null) return;

			string id = ID.EvaluateAs<string>(context_), fx = FX.EvaluateAs<string>(context_);
			// Only the exact string "loop" selects Loop; a missing attribute defaults to "once",
			// and any other value also gives Once.
			var loop = LoopExp.EvaluateAs<string>(context_, "once") == "loop" ? Loop.Loop : Loop.Once;
			// A zero duration means no timer; the end then depends on the loop mode (see
			// FXEffectHandler.Start).
			var duration = Duration.EvaluateAs(context_, TimeSpan.Zero);
			var token = StopToken.EvaluateAs<CallbackToken>(context_);
			// An "async_task_manager" in the context is preferred over "task_manager". With
			// neither, the handler gets null, and FXEffectHandler then sets up no automatic end.
			var tasks = context_.ScriptGetAs<ITaskManager>("async_task_manager") ?? context_.ScriptGetAs<ITaskManager>("task_manager");
			var rate = Rate.EvaluateAs<IBindable<FixedPointNumber>>(context_);
			System.Action<object> callback = null;
			if (Effects != null)
			{
				// Each spawned object gets its own Context wrapping the outer one, so "fx" is
				// bound per object. The effects are queued rather than run inline.
				callback = fx_ => {
					var context = new Context(context_);
					context.Set("fx", fx_);
					Effects.QueueAll(context);
				};
			}

			// A given position wins over any attach point. Attach and child are evaluated only in
			// the attach branch, where child defaults to true so that the effect follows its
			// attach point.
			if (Position != null)
			{
				handler.StartFX(id, fx, Position.EvaluateAs<FVector3>(context_), loop, duration, token, tasks, rate, callback);
			}
			else
			{
				handler.StartFX(id, fx, Attach.EvaluateAs<string>(context_), Child.EvaluateAs(context_, true), loop, duration, token, tasks, rate, callback);
			}
		}
	}

	/// <summary>
	/// Script effect "stop_fx": stops the effects started under the id (all of them without one).
	/// </summary>
	[ProtoName("stop_fx")]
	public class StopFXEffect : FXEffect
	{
		[ProtoSchema("@immediate", Parse.As.Type)]
		public Expression Immediate;

		public override void Serialize(IBFMemberSerializer serializer_)
		{
			base.Serialize(serializer_);
			if (Immediate != null) serializer_.SerializeMember("Immediate", Immediate);
		}

		public override void Deserialize(byte version_, string member_, object value_)
		{
			if (member_ == "Immediate") Immediate = (Expression)value_;
			else base.Deserialize(version_, member_, value_);
		}

		public override void Execute(IScriptInspectable context_)
		{
			base.Execute(context_);
			var handler = GetHandler(context_);
			// Immediate defaults to false, so FXEffectHandler lets live particles run out before
			// their object is destroyed.
			if (handler != null) handler.StopFX(ID.EvaluateAs<string>(context_), Immediate.EvaluateAs(context_, false));
		}
	}

	/// <summary>
	/// Runs the particle effects of one ScriptableUXObject: loads each prefab, places it on an
	/// attach point or at a position, and removes it when it ends or is stopped.
	/// </summary>
	public class FXEffectHandler
	{
		/// <summary>
		/// Bookkeeping for one start: Object stays null until the prefab has loaded, and Stopped
		/// tells a pending load or wait that the effect has already been ended.
		/// </summary>
		private class Running
		{
			public string ID;
			public GameObject Object;
			public bool Stopped;
		}

		private readonly ScriptableUXObject _owner;
		private readonly List<Running> _running = new List<Running>();
		private bool _active = true;

		public FXEffectHandler(ScriptableUXObject owner_)
		{
			_owner = owner_;
		}

		public void StartFX(string id_, string fx_, string attach_, bool child_, FXEffect.Loop loop_, TimeSpan duration_, CallbackToken stopToken_, ITaskManager taskManager_, IBindable<FixedPointNumber> rate_, System.Action<object> callback_)
		{
			Start(id_, fx_, loop_, duration_, stopToken_, taskManager_, rate_, callback_, go => {
				GameObject at;
				// Falls back to the owner's own GameObject when no attach name is given or the
				// name is unknown.
				var parent = attach_ != null && _owner.Attachments.TryGetValue(attach_, out at) ? at : _owner.GameObject;
				// With no parent found, the object keeps the prefab's own transform but is still
				// tracked and played.
				if (parent == null) return;
				go.transform.position = parent.transform.position;
				go.transform.rotation = parent.transform.rotation;
				// A child follows its attach point; otherwise it stays where it started.
				if (child_) go.transform.SetParent(parent.transform, true);
			});
		}

		public void StartFX(string id_, string fx_, FVector3 position_, FXEffect.Loop loop_, TimeSpan duration_, CallbackToken stopToken_, ITaskManager taskManager_, IBindable<FixedPointNumber> rate_, System.Action<object> callback_)
		{
			Start(id_, fx_, loop_, duration_, stopToken_, taskManager_, rate_, callback_, go => go.transform.position = position_.ToVector3());
		}

		private void Start(string id_, string fx_, FXEffect.Loop loop_, TimeSpan duration_, CallbackToken stopToken_, ITaskManager taskManager_, IBindable<FixedPointNumber> rate_, System.Action<object> callback_, System.Action<GameObject> place_)
		{
			// An empty or null effect name is ignored before any entry is recorded, so there is
			// nothing to stop later.
			if (string.IsNullOrEmpty(fx_)) return;
			var running = new Running { ID = id_ };
			// The entry is listed before loading, so StopFX or the stop token can cancel an effect
			// whose prefab has not arrived yet.
			_running.Add(running);
			if (stopToken_ != null) stopToken_.OnInvoke(() => Stop(running, false));

			AssetManager.RequestAsset<GameObject>(fx_, req => {
				// Stopped or owner gone while loading: nothing is shown.
				if (running.Stopped || req.asset == null)
				{
					_running.Remove(running);
					return;
				}
				var go = UnityEngine.Object.Instantiate(req.asset);
				running.Object = go;
				place_(go);
				// Applying _active here keeps late arrivals consistent with a SetActive(false)
				// issued while they were loading.
				go.SetActive(_active);
				var systems = go.GetComponentsInChildren<ParticleSystem>();
				foreach (var ps in systems)
				{
					var main = ps.main;
					main.loop = loop_ == FXEffect.Loop.Loop;
					// The rate is read once at start; later changes to the bindable are not
					// followed.
					if (rate_ != null) main.simulationSpeed = rate_.Get().ToFloat();
					ps.Play();
				}

				// An automatic end needs a task manager and either a positive duration or Once
				// mode. For example, Loop with 3 s stops after 3 s, and Loop with zero duration
				// runs until StopFX or the stop token.
				if (taskManager_ != null && (duration_ > TimeSpan.Zero || loop_ == FXEffect.Loop.Once))
				{
					var wait = WaitTask.Get(this);
					// A positive duration sets a fixed wait. Otherwise (Once) the wait ends when
					// no particle system is alive or the entry was stopped; the null check covers
					// systems destroyed along with the object.
					if (duration_ > TimeSpan.Zero) wait.Duration = duration_;
					else wait.Until = () => running.Stopped || !Array.Exists(systems, ps => ps != null && ps.IsAlive());
					wait.OnComplete = () => Stop(running, false);
					taskManager_.Add(wait);
				}

				if (callback_ != null) callback_(go);
			});
		}

		/// <summary>
		/// A null id stops every effect. Without immediate_ the particles stop emitting and the
		/// object goes once they have died out.
		/// </summary>
		public void StopFX(string id_, bool immediate_)
		{
			// ToArray takes a snapshot because Stop removes entries from _running while this loop
			// runs.
			foreach (var running in _running.ToArray())
			{
				if (id_ == null || running.ID == id_) Stop(running, immediate_);
			}
		}

		public void SetActive(bool active_)
		{
			_active = active_;
			foreach (var running in _running)
			{
				if (running.Object != null) running.Object.SetActive(active_);
			}
		}

		private void Stop(Running running_, bool immediate_)
		{
			// Setting Stopped first lets any load or wait still pending for this entry see the
			// stop.
			running_.Stopped = true;
			_running.Remove(running_);
			var go = running_.Object;
			if (go == null) return;
			float linger = 0f;
			foreach (var ps in go.GetComponentsInChildren<ParticleSystem>())
			{
				ps.Stop();
				// The longest constant start lifetime sets the delay before Destroy, in seconds.
				// Systems with lifetimes 0.5 and 2 keep the object 2 seconds, while an immediate
				// stop destroys it at once.
				if (!immediate_) linger = Mathf.Max(linger, ps.main.startLifetime.constant);
			}
			UnityEngine.Object.Destroy(go, linger);
		}
	}
}
