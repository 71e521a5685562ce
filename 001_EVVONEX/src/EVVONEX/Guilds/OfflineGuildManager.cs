/*
 * Answers no script keys: ScriptGet throws ArgumentException naming the key, or "<null>" for a
 * null key, and the other two lookups always report nothing set.
 */
using System;
using UnityEngine;
using EVVONEX.Core.BFScript;

namespace EVVONEX.Guilds
{
	public class OfflineGuildManager : IScriptInspectable
	{
		public OfflineGuildManager()
		{
		}

		#region ScriptEngine

		public object ScriptGet( object key_ )
		{
			throw new ArgumentException( key_?.ToString() ?? "<null>" );
		}
		
		public bool ScriptIsSet( object key_ )
		{
			return false;
		}
		
		public bool ScriptTryGet( object key_, out object result_ )
		{
			result_ = null;
			return false;
		}

		#endregion
	}
}
