using System;
using System.Collections.Generic;
using EVVONEX.Core;
using EVVONEX.Core.BFScript;
using EVVONEX.Core.Math;
using EVVONEX.Core.Serialization;
using EVVONEX.PELMEVEL.ProtoData;

namespace EVVONEX.PELMEVEL.RPG.Effects
{
	/// <summary>
	/// Base of the sound effects. A sound has a name and, optionally, an id to stop it by. What can
	/// play sounds implements Handler and is found in the context under "sound_handler"; without
	/// one, sounds go straight to the audio manager.
	/// </summary>
	public abstract class SoundEffect : Effect, IBFSerializable, IBFSerializablePackageID
	{
		public const string HandlerName = "sound_handler";

		public interface Handler
		{
			void PlaySound(string id_, string name_, FixedPointNumber volume_, FixedPointNumber pitch_, CallbackToken token_, System.Action callback_);
			void StopSound(string id_);
		}

		[ProtoSchema("@id", Parse.As.Type)]
		public Expression ID;

		[ProtoSchema("@name", Parse.As.Type)]
		public Expression Name;

		[ProtoSchema("@target", Parse.As.Type)]
		public Expression Target;

		string IBFSerializablePackageID.PackageID { get { return null; } }

		public override void Serialize(IBFMemberSerializer serializer_)
		{
			base.Serialize(serializer_);
			if (ID != null) serializer_.SerializeMember("ID", ID);
			if (Name != null) serializer_.SerializeMember("Name", Name);
			if (Target != null) serializer_.SerializeMember("Target", Target);
		}

		public override void Deserialize(byte version_, string member_, object value_)
		{
			switch (member_)
			{
				case "ID": ID = (Expression)value_; break;
				case "Name": Name = (Expression)value_; break;
				case "Target": Target = (Expression)value_; break;
				default: base.Deserialize(version_, member_, value_); break;
			}
		}

		protected Handler GetHandler(IScriptInspectable context_)
		{
			return Target.EvaluateOrGet<Handler>(context_, HandlerName);
		}
	}

	/// <summary>
	/// Plays the sounds of one UX object through the audio manager, at their volume and pitch,
	/// keeping each under its id until stopped (by id, by its stop token, or all without an id).
	/// The audio toolkit does not report the end of a sound, so a sound counts as done once
	/// started (its callback runs then).
	/// </summary>
	public class SoundEffectHandler : SoundEffect.Handler
	{
		readonly Dictionary<string, List<AudioObject>> _sounds = new Dictionary<string, List<AudioObject>>();

		public void PlaySound(string id_, string name_, FixedPointNumber volume_, FixedPointNumber pitch_, CallbackToken token_, System.Action callback_)
		{
			if (volume_ > FixedPointNumber.Zero)
			{
				var sound = BFAudioManager.PlaySound(name_, 0f, (float)volume_.ToDouble(), (float)pitch_.ToDouble());
				if (sound != null)
				{
					_sounds.GetOrCreate(id_ ?? string.Empty).Add(sound);
					if (token_ != null) token_.OnInvoke(sound.Stop);
				}
			}
			if (callback_ != null) callback_();
		}

		public void StopSound(string id_)
		{
			foreach (var id in id_ != null ? new List<string> { id_ } : new List<string>(_sounds.Keys))
			{
				List<AudioObject> sounds;
				if (!_sounds.TryGetValue(id, out sounds)) continue;
				foreach (var sound in sounds) sound.Stop();
				_sounds.Remove(id);
			}
		}
	}

	/// <summary>
	/// Script effect "play_sound": plays the sound at volume and pitch (1 by default); the child
	/// effects are queued when it is done.
	/// </summary>
	[ProtoName("play_sound", "sound")]
	public class PlaySoundEffect : SoundEffect
	{
		[ProtoSchema("@volume", Parse.As.Type)]
		public Expression Volume;

		[ProtoSchema("@pitch", Parse.As.Type)]
		public Expression Pitch;

		[ProtoSchema("@stop_token", Parse.As.Type)]
		public Expression StopToken;

		[ProtoSchema(".*", Parse.As.Type)]
		public List<Effect> Effects;

		public override void Serialize(IBFMemberSerializer serializer_)
		{
			base.Serialize(serializer_);
			if (Volume != null) serializer_.SerializeMember("Volume", Volume);
			if (Pitch != null) serializer_.SerializeMember("Pitch", Pitch);
			if (StopToken != null) serializer_.SerializeMember("StopToken", StopToken);
			if (Effects != null) serializer_.SerializeMember("Effects", Effects);
		}

		public override void Deserialize(byte version_, string member_, object value_)
		{
			switch (member_)
			{
				case "Volume": Volume = (Expression)value_; break;
				case "Pitch": Pitch = (Expression)value_; break;
				case "StopToken": StopToken = (Expression)value_; break;
				case "Effects": Effects = (List<Effect>)value_; break;
				default: base.Deserialize(version_, member_, value_); break;
			}
		}

		public override void Execute(IScriptInspectable context_)
		{
			base.Execute(context_);
			var name = Name.EvaluateAs<string>(context_);
			var handler = GetHandler(context_);
			System.Action done = null;
			if (Effects != null) done = () => Effects.QueueAll(context_);

			if (handler != null)
			{
				handler.PlaySound(ID.EvaluateAs<string>(context_), name, Volume.EvaluateAs(context_, FixedPointNumber.One), Pitch.EvaluateAs(context_, FixedPointNumber.One), StopToken.EvaluateAs<CallbackToken>(context_), done);
			}
			else
			{
				BFAudioManager.PlaySound(name);
				if (done != null) done();
			}
		}
	}

	/// <summary>
	/// Script effect "stop_sound": stops the sound started under the id (every sound of the
	/// handler without one).
	/// </summary>
	[ProtoName("stop_sound")]
	public class StopSoundEffect : SoundEffect
	{
		public override void Execute(IScriptInspectable context_)
		{
			base.Execute(context_);
			var handler = GetHandler(context_);
			if (handler != null) handler.StopSound(ID.EvaluateAs<string>(context_));
		}
	}

	/// <summary>
	/// Script effect "play_music": starts the music track, unless it is the one playing.
	/// </summary>
	[ProtoName("play_music")]
	public class PlayMusicEffect : SoundEffect
	{
		/// <summary>
		/// The track playing; null when none is.
		/// </summary>
		public static string Current { get; private set; }

		public override void Execute(IScriptInspectable context_)
		{
			base.Execute(context_);
			var name = Name.EvaluateAs<string>(context_);
			if (name == Current) return;
			Current = name;
			BFAudioManager.PlaySound(name);
		}

		internal static void Stop()
		{
			Current = null;
		}
	}

	/// <summary>
	/// Script effect "stop_music": ends the music track.
	/// </summary>
	[ProtoName("stop_music")]
	public class StopMusicEffect : SoundEffect
	{
		public override void Execute(IScriptInspectable context_)
		{
			base.Execute(context_);
			PlayMusicEffect.Stop();
		}
	}

	/// <summary>
	/// Base of the ambient loop effects: fade times in seconds.
	/// </summary>
	public abstract class AmbientEffect : SoundEffect
	{
		[ProtoSchema("@fade_out", Parse.As.Type)]
		public Expression FadeOut;

		[ProtoSchema("@fade_in", Parse.As.Type)]
		public Expression FadeIn;

		public override void Serialize(IBFMemberSerializer serializer_)
		{
			base.Serialize(serializer_);
			if (FadeOut != null) serializer_.SerializeMember("FadeOut", FadeOut);
			if (FadeIn != null) serializer_.SerializeMember("FadeIn", FadeIn);
		}

		public override void Deserialize(byte version_, string member_, object value_)
		{
			switch (member_)
			{
				case "FadeOut": FadeOut = (Expression)value_; break;
				case "FadeIn": FadeIn = (Expression)value_; break;
				default: base.Deserialize(version_, member_, value_); break;
			}
		}

		protected static float Seconds(Expression time_, IScriptInspectable context_)
		{
			return (float)time_.EvaluateAs(context_, TimeSpan.Zero).TotalSeconds;
		}
	}

	/// <summary>
	/// Script effect "play_ambient": switches the ambient loop, fading the old one out and the new
	/// one in.
	/// </summary>
	[ProtoName("play_ambient")]
	public class PlayAmbientEffect : AmbientEffect
	{
		public override void Execute(IScriptInspectable context_)
		{
			base.Execute(context_);
			BFAudioManager.SetAmbientSoundTo(Name.EvaluateAs<string>(context_), Seconds(FadeOut, context_), Seconds(FadeIn, context_));
		}
	}

	/// <summary>
	/// Script effect "stop_ambient": ends the ambient loop, or with previous="true" goes back to
	/// the loop that played before it.
	/// </summary>
	[ProtoName("stop_ambient")]
	public class StopAmbientEffect : AmbientEffect
	{
		[ProtoSchema("@previous", Parse.As.Type)]
		public Expression Previous;

		public override void Serialize(IBFMemberSerializer serializer_)
		{
			base.Serialize(serializer_);
			if (Previous != null) serializer_.SerializeMember("Previous", Previous);
		}

		public override void Deserialize(byte version_, string member_, object value_)
		{
			if (member_ == "Previous") Previous = (Expression)value_;
			else base.Deserialize(version_, member_, value_);
		}

		public override void Execute(IScriptInspectable context_)
		{
			base.Execute(context_);
			var fade = Seconds(FadeOut, context_);
			if (Previous.EvaluateAs(context_, false)) BFAudioManager.SetAmbientSoundToPrevious(fade);
			else BFAudioManager.SetAmbientSoundTo(null, fade, Seconds(FadeIn, context_));
		}
	}
}
