/*
 * Builds UI controls from lists of ProtoControl prototypes under a parent host and signals
 * completion through a callback. The list-based overloads combine the list's own styles with any
 * passed styles and forward to the core overload. That overload starts each prototype's
 * asynchronous instantiation and collects the results by index. Once the last result arrives, it
 * sets z-order from list position, relayouts the parent and invokes the callback. A null or empty
 * input invokes the callback straight away.
 */
using UnityEngine;
using EVVONEX.Core;
using EVVONEX.Core.BFScript;

namespace EVVONEX.PELMEVEL.ProtoData
{
	public static class ProtoUIExtensions
	{
		public static void Instantiate(
			this System.Collections.Generic.IList<ProtoControl> controls_,
			IDFControlHost parent_,
			IScriptInspectable context_,
			System.Action callback_)
		{
			Instantiate(controls_, parent_, context_, null, callback_);
		}

		public static void Instantiate(
			this ProtoControl.ProtoControlList list_,
			IDFControlHost parent_,
			IScriptInspectable context_,
			System.Action callback_)
		{
			Instantiate(list_, parent_, context_, null, callback_);
		}

		public static void Instantiate(
			this ProtoControl.ProtoControlList list_,
			IDFControlHost parent_,
			IScriptInspectable context_,
			StyleMap styles_,
			System.Action callback_)
		{
			if(list_ != null)
				Instantiate(list_.Controls, parent_, context_,
					new StyleMap(list_).Merged(styles_), callback_);
			else
				callback_.SafeInvoke();
		}

		public static void Instantiate(
			this System.Collections.Generic.IList<ProtoControl> controls_,
			IDFControlHost parent_,
			IScriptInspectable context_,
			StyleMap styles_,
			System.Action callback_)
		{
			if(controls_ != null && controls_.Count > 0)
			{
				dfControl[] controls = new dfControl[controls_.Count];
				int pending = controls_.Count;
				for(int z = 0; z < controls_.Count; ++z)
				{
					// Per-iteration copy of the index, so each completion writes its own slot.
					int z__ = z;
					ProtoControl controlProto = controls_[z];
					controlProto.Instantiate(parent_, context_, styles_, control =>
						{
							controls[z__] = control;
							if(--pending == 0)
							{
								// Completions may arrive in any order, but z-order follows list
								// position: three controls get 1, 2 and 3, and null results are
								// skipped.
								for(z__ = 0; z__ < controls.Length; ++z__)
								{
									if(controls[z__] != null)
										controls[z__].ZOrder = z__ + 1;
								}
								dfControl parentControl = parent_ as dfControl;
								if(parentControl != null)
									parentControl.ResetLayout(true, true);
								callback_.SafeInvoke();
							}
						});
				}
			}
			else
				callback_.SafeInvoke();
		}
	}
}
