using System;
using System.Collections;
using System.Collections.Generic;
using EVVONEX.Core.BFScript;
using EVVONEX.Core.Math;
using EVVONEX.Core.Serialization;
using EVVONEX.PELMEVEL.ProtoData;
using UnityEngine;

namespace EVVONEX.PELMEVEL.RPG.Effects
{
	/// <summary>
	/// A formation placed in the world: its centre, and per formation size the offset of each
	/// slot from it.
	/// </summary>
	public class FormationTransform : ITransform
	{
		public readonly FTransform Center;
		public readonly Dictionary<int, FTransform[]> Offsets;

		public FormationTransform(FTransform center_, Dictionary<int, FTransform[]> offsets_)
		{
			Center = center_;
			Offsets = offsets_;
		}

		public IVector3 Position { get { return Center.Position; } }
		public IVector3 Rotation { get { return Center.Rotation; } }
		public IVector3 Scale { get { return Center.Scale; } }

		public FTransform ToFTransform()
		{
			return Center;
		}

		/// <summary>
		/// Where slot_ of a formation of size_ stands; the centre when the formation has no such
		/// slot.
		/// </summary>
		public FTransform At(int size_, int slot_)
		{
			FTransform[] offsets;
			if (Offsets == null || !Offsets.TryGetValue(size_, out offsets) || slot_ < 0 || slot_ >= offsets.Length) return Center;
			return new FTransform(Center.Position + offsets[slot_].Position, Center.Rotation, Center.Scale);
		}
	}

	/// <summary>
	/// Script effect "navigate": walks the UX object through the points of a path (one point or a
	/// list), time per leg, standing in its slot of each waypoint's formation. At a waypoint with
	/// a navigation effect, the object runs that named effect with "waypoint" set. The script
	/// holds until the walk ends; then the child effects are queued.
	/// </summary>
	[ProtoName("navigate")]
	public class NavigateEffect : UXTargetEffect
	{
		public class WaypointInfo : ITransform
		{
			public FormationTransform Formation;
			public string NavigationEffect;

			public IVector3 Position { get { return Formation.Position; } }
			public IVector3 Rotation { get { return Formation.Rotation; } }
			public IVector3 Scale { get { return Formation.Scale; } }

			public FTransform ToFTransform()
			{
				return Formation.ToFTransform();
			}
		}

		[ProtoSchema("@path", Parse.As.Type)]
		public Expression Path;

		[ProtoSchema("@slot", Parse.As.Type)]
		public Expression Slot;

		[ProtoSchema("@size", Parse.As.Type)]
		public Expression Size;

		[ProtoSchema("@time", Parse.As.Type)]
		public Expression Time;

		[ProtoSchema(".*", Parse.As.Type)]
		public List<Effect> Effects;

		public override void Serialize(IBFMemberSerializer serializer_)
		{
			base.Serialize(serializer_);
			if (Path != null) serializer_.SerializeMember("Path", Path);
			if (Slot != null) serializer_.SerializeMember("Slot", Slot);
			if (Size != null) serializer_.SerializeMember("Size", Size);
			if (Time != null) serializer_.SerializeMember("Time", Time);
			if (Effects != null) serializer_.SerializeMember("Effects", Effects);
		}

		public override void Deserialize(byte version_, string member_, object value_)
		{
			switch (member_)
			{
				case "Path": Path = (Expression)value_; break;
				case "Slot": Slot = (Expression)value_; break;
				case "Size": Size = (Expression)value_; break;
				case "Time": Time = (Expression)value_; break;
				case "Effects": Effects = (List<Effect>)value_; break;
				default: base.Deserialize(version_, member_, value_); break;
			}
		}

		public override void Execute(IScriptInspectable context_)
		{
			base.Execute(context_);
			var ux = GetTarget(context_) as ScriptableUXObject;
			if (ux == null) return;

			var path = Path.Evaluate(context_);
			var points = new List<ITransform>();
			if (path is ITransform) points.Add((ITransform)path);
			else if (path is IEnumerable) foreach (var point in (IEnumerable)path) points.Add((ITransform)point);

			var seconds = (float)Time.EvaluateAs(context_, TimeSpan.FromSeconds(1)).TotalSeconds;
			Walk(ux, points, 0, Size.EvaluateAs(context_, 1), Slot.EvaluateAs(context_, 0), seconds, Hold(context_, Effects));
		}

		private static void Walk(ScriptableUXObject ux_, List<ITransform> points_, int index_, int size_, int slot_, float seconds_, System.Action done_)
		{
			if (index_ >= points_.Count || ux_.Destroyed)
			{
				done_();
				return;
			}

			var start = ux_.Transform.Get();
			var waypoint = points_[index_] as WaypointInfo;
			var end = waypoint != null ? waypoint.Formation.At(size_, slot_) : points_[index_].ToFTransform();
			System.Action arrive = () => {
				ux_.Transform.Set(new FTransform(end.Position, end.Rotation, start.Scale));
				if (waypoint != null && !string.IsNullOrEmpty(waypoint.NavigationEffect)) ux_.Execute(waypoint.NavigationEffect, "waypoint", waypoint);
				Walk(ux_, points_, index_ + 1, size_, slot_, seconds_, done_);
			};

			// Nothing to move on screen yet (the model is loading): the object is placed at once.
			if (ux_.GameObject == null)
			{
				arrive();
				return;
			}
			iTween.ValueTo(ux_.GameObject, iTween.Hash(
				"from", start.Position.ToVector3(),
				"to", end.Position.ToVector3(),
				"time", seconds_,
				"onupdate", (System.Action<Vector3>)(p => {
					var step = ux_.Transform.Get();
					step.Position = p.ToFVector3();
					ux_.Transform.Set(step);
				}),
				"oncomplete", arrive));
		}
	}
}
