/*
 * A widget component that builds a UXWidget from a proto description and answers script lookups
 * for it. InitFromProtoControl finds the ProtoUX and passes it to SetupUX, which creates UX,
 * attaches it to a dialog or the global manager, and may wire a click handler. Script lookups
 * answer "game_object" and "ux" here and forward every other key to the inspector of
 * ScriptDefault. The lifecycle hooks run named UX actions only once UX exists, so a widget that
 * was never initialised ignores them.
 */
using System.Collections.Generic;
using System.Linq;
using EVVONEX.Core;
using EVVONEX.Core.BFScript;
using EVVONEX.Core.Math;
using EVVONEX.Core.Values;

namespace EVVONEX.PELMEVEL.ProtoData
{
	public class BFWidget : DefaultGameObjectInspector
	, IScriptInspectable
	, IInitFromProtoControl
	{
		// Attach this to any game object that is to be inspected from UX Properties
		public			UXObject					UX									{ get; private set; }


		#region ScriptEngine

		public BFWidget()
		{ 
		}

		public object ScriptGet( object key_ )
		{
			switch ( key_?.ToString() )
			{
				case "game_object":
					return ScriptDefault;

				case "ux":
					return UX;

				default:
					// Keys other than game_object and ux go to the underlying game object's
					// inspector; a null ScriptDefault gives null, as in ScriptIsSet.
					return ScriptDefault.AsScriptInspectable()?.ScriptGet( key_ );
			}
		}

		public bool ScriptIsSet( object key_ )
		{
			switch ( key_?.ToString() )
			{
				case "game_object":
					return true;
				case "ux":
					return true;
				default:
					return ScriptDefault?.AsScriptInspectable().ScriptIsSet( key_ ) == true;
			}
		}
		
		public bool ScriptTryGet( object key_, out object result_ )
		{
			switch ( key_?.ToString() )
			{
				case "game_object":
					result_ = ScriptDefault;
					return true;
				case "ux":
					result_ = UX;
					return true;
				default:
					// The pattern match turns a null inspectable into the null/false result below
					// instead of a call on null.
					if ( ScriptDefault.AsScriptInspectable() is IScriptInspectable si )
					{
						return si.ScriptTryGet( key_, out result_ );
					}
					result_ = null;
					return false;
			}
		}

		#endregion

		#region IInitFromProtoControl

		public virtual void InitFromProtoControl( ProtoControl proto_, IScriptInspectable context_ )
		{
			if ( proto_ is ProtoWidget p_ )
			{
				// The widget's own UX wins. Otherwise it is looked up in the context under proto,
				// then ux_widgets, then WidgetName. If neither gives a result, UX stays null and
				// every hook here does nothing.
				ProtoUX ux_ = p_.UX ?? context_.ScriptInspect< ProtoUX >( "proto", "ux_widgets", p_.WidgetName );
				if ( ux_ != null )
				{
					SetupUX( context_, ux_, p_.Params );
					// Registers this widget in its UX context under the proto control's name, so
					// scripts in that context can reach it.
					UX.Context.Set( proto_.Name, this );
				}
			}
		}

		#endregion

		protected void SetupUX( IScriptInspectable context_, ProtoUX protoUX_, Dictionary< string, Expression > params_ = null )
		{
			// The script scope always holds "widget" bound to this component, merged with the
			// proto's params and the context.
			Dictionary< string, object > protoScope_ = NamedValues.Create( "widget", this ).Merge( params_, context_ );
			var myControl = GetComponent< dfControl >();
			DialogBase dialog = GuiHelper.GetDialog( myControl );
			// A widget inside a dialog that has its own UX joins that dialog's UX. Any other
			// widget joins the global UX manager.
			if ( dialog != null && dialog.UXDialog != null )
			{
				UX = new UXWidget( this, dialog.UXDialog, protoUX_, protoScope_ );
			}
			else
			{
				UX = new UXWidget( this, Hammer.Hammer.UX.Manager, protoUX_, protoScope_ );
			}

			// The control is made interactive and gets a click handler only when the proto defines
			// an on_click effect.
			if ( protoUX_.Effects.GetOrDefault( "on_click" ) != null )
			{
				myControl.IsInteractive = true;
				myControl.Click += ( c, args ) =>
				{
					// The dialog is looked up again at click time rather than captured at setup.
					// Clicks run on_click and consume the event only when there is no dialog or
					// its input is enabled.
					DialogBase db = GuiHelper.GetDialog( myControl );
					if ( db == null || db.InputEnabled )
					{
						UX.Execute( "on_click" );
						args.Use();
					}
				};
			}
		}


		#region MonoBehaviour

		protected virtual void Start()
		{
			if ( UX != null )
				UX.Execute( "start" );
		}

		protected virtual void OnEnable()
		{
			if ( UX != null )
				UX.Execute( "on_enable" );
		}

		protected virtual void OnDisable()
		{
			if ( UX != null )
				UX.Execute( "on_disable" );
		}

		protected virtual void OnAwake()
		{
			if ( UX != null )
				UX.Execute( "on_awake" );
		}

		/// <summary>
		/// Destroys the UX when the component is destroyed. Unlike the other hooks, this runs no
		/// script action.
		/// </summary>
		protected virtual void OnDestroy()
		{
			if ( UX != null )
				UX.Destroy();
		}

		#endregion
	}
}
