/*
 * Releases a scene object from what it is attached to. Execute resolves Target to a GameObject,
 * either through a ScriptableUXObject wrapper or by direct cast. If that object has an
 * ObjectTracker, the tracker's target is cleared and the transform is left alone; otherwise the
 * object is unparented. A target that resolves to nothing throws, unless Target is an
 * OptionalExpression.
 */
using System;
using EVVONEX.Core;
using EVVONEX.Core.Events;
using EVVONEX.Core.Serialization;
using EVVONEX.Core.Math;
using EVVONEX.Core.BFScript;
using EVVONEX.PELMEVEL;
using EVVONEX.PELMEVEL.ProtoData;
using UnityEngine;

namespace EVVONEX.PELMEVEL.RPG.Effects
{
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
			var objGO = Target.EvaluateAs<object>(context_, null);
			var savedEntity = objGO as ScriptableUXObject;
			// A ScriptableUXObject is unwrapped to its GameObject; any other value is cast to
			// GameObject, or becomes null if the cast fails.
			GameObject targetGO = savedEntity != null ? savedEntity.GameObject : objGO.CastOrDefault<GameObject>();
			ObjectTracker tracker = targetGO != null ? targetGO.GetComponent<ObjectTracker>() : null;
			if( tracker != null )
			{
				tracker.target = null;
			}
			else
			{
				// An OptionalExpression that resolves to nothing skips quietly instead of
				// throwing.
				if (targetGO == null && !(Target is OptionalExpression))
					throw new InvalidOperationException("Unable to find target: " + Target);
				if( targetGO != null )
					targetGO.transform.parent = null;
			}
		}
	}
}
