using System;
using EVVONEX.Core;
using EVVONEX.Core.Events;
using EVVONEX.Core.Serialization;
using EVVONEX.Core.Math;
using EVVONEX.Core.BFScript;
using EVVONEX.Core.BFScript.AST;
using EVVONEX.Core.Logging.LegacyCodeLogging;
using EVVONEX.Core.Math.Filters;
using EVVONEX.Diagnostics;
using EVVONEX.Diagnostics.Performance;
using EVVONEX.PELMEVEL;
using EVVONEX.PELMEVEL.Animation;
using EVVONEX.PELMEVEL.Assets;
using EVVONEX.PELMEVEL.Callbacks;
using EVVONEX.PELMEVEL.Combat;
using EVVONEX.PELMEVEL.Combat.Modifiers;
using EVVONEX.PELMEVEL.Data;
using EVVONEX.PELMEVEL.ProtoData;
using EVVONEX.PELMEVEL.ProtoData.FlamingO;
using EVVONEX.PELMEVEL.RPG.Designer;
using EVVONEX.PELMEVEL.RPG.Movement;
using EVVONEX.PELMEVEL.RPG.Movement.Paths;
using EVVONEX.PELMEVEL.RPG.Movement.Paths.Validation;
using EVVONEX.PELMEVEL.RPG.Movement.Solvers;
using EVVONEX.PELMEVEL.RPG.Printing;
using EVVONEX.PELMEVEL.Vision;
using EVVONEX.PELMEVEL.World;
using EVVONEX.PELMEVEL.World.Markers;
using EVVONEX.Hammer.Hammer;
using EVVONEX.Hammer.Hammer.AI.Entities.WorldEntityComponents.Shared.Locomotors.Components;
using EVVONEX.Hammer.Hammer.Entities.GameplayElements;
using EVVONEX.Hammer.Hammer.Entities.WorldEntityComponents.Additional;
using EVVONEX.Hammer.Hammer.Entities.WorldEntityComponents.Audio;
using EVVONEX.Hammer.Hammer.Entities.WorldEntityComponents.Hitboxes;
using EVVONEX.Hammer.Hammer.Entities.WorldEntityComponents.LookAts;
using EVVONEX.Hammer.Hammer.PlayerServices.AI;
using EVVONEX.Hammer.Hammer.PlayerServices.AI.ComponentData;
using EVVONEX.Hammer.Hammer.PlayerServices.AI.Notification;
using EVVONEX.Hammer.Hammer.PlayerServices.PlayerData;
using EVVONEX.Hammer.Hammer.PlayerServices.SystemMessages;
using EVVONEX.Hammer.Hammer.PlayerServices.Voices;
using EVVONEX.Hammer.Hammer.Providers;
using EVVONEX.Hammer.Hammer.UX;
using EVVONEX.Hammer.Hammer.World.StatsSystem;
using EVVONEX.Hammer.Hammer.World.Behaviors;
using EVVONEX.Hammer.Hammer.World.Tiles.TileTypes;
using EVVONEX.Hammer.Hammer.World.TimerSystem;
using EVVONEX.Hammer.Hammer.UX.Dungeon.FloatingText;
using UnityEngine;
using EVVONEX.Hammer.Hammer.AI.Entities;
using EVVONEX.Hammer.Hammer.AI.Entities.WorldEntityComponents.Spawn;
using EVVONEX.Hammer.Hammer.UX.Dungeon.HUD;
using ProgressBar = EVVONEX.Hammer.Hammer.UX.Dungeon.HUD.ProgressBar;

namespace EVVONEX.PELMEVEL.RPG.Effects
{
	/// <summary>
	/// Script effect "detach". It releases an object either from its ObjectTracker or from its
	/// transform parent.
	/// </summary>
	[ProtoName("detach")]
	public class DetachEffect : Effect, IBFSerializable, IBFSerializablePackageID
	{
		[ProtoSchema("target", Parse.As.Type)]
		public Expression		Target;

		public byte VERSION
		{
			get { return 0; }
		}

		string IBFSerializablePackageID.PackageID
		{
			get { return null; }
		}

		public void Serialize(EVVONEX.Core.Serialization.IBFMemberSerializer serializer_)
		{
			base.Serialize(serializer_);
			if (Target != null)
				serializer_.SerializeMember("Target", Target);

		}

		public void Deserialize(byte version_, string member_, object value_)
		{
			switch (member_)
			{
				case "Target":
					Target = (Expression) value_;
					break;
				default:
					base.Deserialize(version_, member_, value_);
					break;
			}

		}

		public override void Execute( IScriptInspectable context_ )
		{
			base.Execute(context_);
			// The target may be a ScriptableUXObject wrapper or anything castable to GameObject.
			// The wrapper's GameObject is tried first.
			var objGO = Target.EvaluateAs<object>(context_, null);
			var savedEntity = objGO as ScriptableUXObject;
			GameObject targetGO = savedEntity != null ? savedEntity.GameObject : objGO.CastOrDefault<GameObject>();
			ObjectTracker tracker = targetGO != null ? targetGO.GetComponent<ObjectTracker>() : null;
			// A tracked object only has its tracker target cleared, and its parent is left as it
			// is.
			if( tracker != null )
			{
				tracker.target = null;
			}
			else
			{
				// A missing target throws unless the target expression is an OptionalExpression.
				// In that case nothing happens.
				if (targetGO == null && !(Target is OptionalExpression))
					throw new InvalidOperationException("Unable to find target: " + Target);
				// Setting parent to null moves the object to the scene root. Unity keeps its world
				// position when doing so.
				if( targetGO != null )
					targetGO.transform.parent = null;
			}
		}
	}
}
