/*
 * Wraps a BFWidget as a UX object that scripts can inspect. Both constructors store the widget and
 * then run InitializeInt. InitializeInt puts the widget and this wrapper into Context, runs base
 * initialization and makes the widget the fallback for Values. The three IScriptInspectable
 * lookups resolve the same fixed key names to members and send any other key to Values, so all
 * three switches have to be kept in step.
 */
using System.Collections.Generic;
using EVVONEX.Core.BFScript;
using EVVONEX.PELMEVEL.Sim;

namespace EVVONEX.PELMEVEL.ProtoData
{
	public class UXWidget : UXObject, IScriptInspectable
	{
		private BFWidget _widget;

		public UXWidget(BFWidget widget_, UXDialog dialog_,
			ProtoUX proto_,
			Dictionary<string, object> params_ = null)
			: base(dialog_, proto_, params_)
		{
			_widget = widget_;
			InitializeInt(null, params_);
		}

		public UXWidget(BFWidget widget_, UXManager manager_,
			ProtoUX proto_,
			Dictionary<string, object> params_ = null)
			: base(manager_, proto_, params_)
		{
			_widget = widget_;
			InitializeInt(null, params_);
		}

		/// <summary>
		/// Empty override, so a call through the virtual Initialize does nothing; setup runs from
		/// the constructors via InitializeInt after _widget is assigned.
		/// </summary>
		protected override void Initialize(SimObject simObject_,
			Dictionary<string, object> params_) {}

		private void InitializeInt(SimObject simObject_,
			Dictionary<string, object> params_)
		{
			Context.Set("widget", _widget);
			Context.Set("ux_widget", this);
			base.Initialize(simObject_, params_);
			// Values may be null after base initialization, so the fallback is set only when it
			// exists.
			if(Values != null)
				Values.SetFallback(_widget);
		}

		#region IScriptInspectable implementation
		public object ScriptGet(object key_)
		{
			// Keys are compared by their ToString text, so any key object whose text matches a
			// name resolves; a null key goes to the default branch.
			switch(key_?.ToString())
			{
				case "abilities":
					return Abilities;
				case "async_tasks":
					return _asyncTasks;
				case "audio_pitch":
					return AudioPitch;
				case "children":
					return Children;
				case "context":
					return Context;
				case "destroyed":
					return Destroyed;
				case "id":
					return InstanceID;
				case "manager":
					return Manager;
				case "params":
					return Params;
				case "parent":
					return Parent;
				case "proto":
					return Proto;
				case "serial_tasks":
					return _serialTasks;
				case "sim_object":
					return SimObject;
				case "task_index":
					return _taskIndex;
				case "time":
					return _time;
				case "values":
					return Values;
				default:
					// Like the other two lookups, this checks for null Values or a null
					// inspectable result before using it.
					return Values.AsScriptInspectable()?.ScriptGet(key_);
			}
		}

		public bool ScriptIsSet(object key_)
		{
			switch(key_?.ToString())
			{
				// Each fixed name reports true even when its member currently holds null.
				case "abilities":
					return true;
				case "async_tasks":
					return true;
				case "audio_pitch":
					return true;
				case "children":
					return true;
				case "context":
					return true;
				case "destroyed":
					return true;
				case "id":
					return true;
				case "manager":
					return true;
				case "params":
					return true;
				case "parent":
					return true;
				case "proto":
					return true;
				case "serial_tasks":
					return true;
				case "sim_object":
					return true;
				case "task_index":
					return true;
				case "time":
					return true;
				case "values":
					return true;
				default:
					// A null Values makes every unknown key report unset.
					return Values != null && Values.AsScriptInspectable().ScriptIsSet(key_);
			}
		}

		public bool ScriptTryGet(object key_, out object result_)
		{
			switch(key_?.ToString())
			{
				// Fixed names always succeed and return the member's value, which may be null.
				case "abilities":
					result_ = Abilities;
					return true;
				case "async_tasks":
					result_ = _asyncTasks;
					return true;
				case "audio_pitch":
					result_ = AudioPitch;
					return true;
				case "children":
					result_ = Children;
					return true;
				case "context":
					result_ = Context;
					return true;
				case "destroyed":
					result_ = Destroyed;
					return true;
				case "id":
					result_ = InstanceID;
					return true;
				case "manager":
					result_ = Manager;
					return true;
				case "params":
					result_ = Params;
					return true;
				case "parent":
					result_ = Parent;
					return true;
				case "proto":
					result_ = Proto;
					return true;
				case "serial_tasks":
					result_ = _serialTasks;
					return true;
				case "sim_object":
					result_ = SimObject;
					return true;
				case "task_index":
					result_ = _taskIndex;
					return true;
				case "time":
					result_ = _time;
					return true;
				case "values":
					result_ = Values;
					return true;
				default:
					// Unknown keys go to Values' inspectable; without one the lookup fails and
					// returns a null result.
					IScriptInspectable values = Values.AsScriptInspectable();
					if(values != null)
						return values.ScriptTryGet(key_, out result_);
					result_ = null;
					return false;
			}
		}
		#endregion
	}
}
