/*
 * Describes one configurable server error entry that turns a UI key and a server key into a title
 * and body for display, and can hold nested entries. Serialize writes each non-null member by
 * name, and Deserialize reads them back under the same names. The Script methods expose the same
 * members to scripts under lowercase keys. Resolve puts both keys into a new script context.
 * InternalResolve then filters on the key sets, tries the children in order, and combines the
 * first child result that has data with this entry's own evaluated text.
 */
using System.Collections.Generic;

using UnityEngine;

using EVVONEX.Core;
using EVVONEX.Core.Localization;
using EVVONEX.Core.Serialization;
using EVVONEX.Core.BFScript;

namespace EVVONEX.PELMEVEL.ProtoData {
	[RecursiveImport(true)]
	public class ProtoServerError : ProtoObject, IBFSerializable, IBFSerializablePackageID, IScriptInspectable {
		
		[ProtoSchema("@name", Parse.As.Type, Import = false), ProtoName]
		public string Name;
		
		[ProtoSchema("@ui_keys", Parse.As.String)]
		public TagCollection UIKeys;
		
		[ProtoSchema("@server_keys", Parse.As.String)]
		public TagCollection ServerKeys;
		
		[ProtoSchema("@title", Parse.As.Type)]
		public LocalizedString Title;
		
		[ProtoSchema("@body", Parse.As.Type)]
		public LocalizedString Body;

		[ProtoSchema("@*", Parse.As.Type)]
		public Dictionary<string, Expression> Params;

		/// <summary>
		/// Children are tried in list order during resolution, and the first whose result specifies
		/// any data stops the search.
		/// </summary>
		[ProtoSchema(".*", Parse.As.Type), ListMergeAppend]
		public List<ProtoServerError> ChildErrors;
		
		private ServerErrorDisplayData _finalizedDisplayData;
		
		public byte VERSION { get { return 0; } } 
		string IBFSerializablePackageID.PackageID { get { return null; } }
		
		public void Serialize(IBFMemberSerializer serializer_) 
		{
			base.Serialize(serializer_);
			// Null members are never written, so Deserialize is never called for them and those
			// fields keep their defaults.
			if (this.Name != null) {
				serializer_.SerializeMember("Name", Name);
			}
			if (this.UIKeys != null) {
				serializer_.SerializeMember("UIKeys", UIKeys);
			}
			if (this.ServerKeys != null) {
				serializer_.SerializeMember("ServerKeys", ServerKeys);
			}
			if (this.Title != null) {
				serializer_.SerializeMember("Title", Title);
			}
			if (this.Body != null) {
				serializer_.SerializeMember("Body", Body);
			}
			if (this.Params != null) {
				serializer_.SerializeMember("Params", Params);
			}
			if (this.ChildErrors != null) {
				serializer_.SerializeMember("ChildErrors", ChildErrors);
			}
		}
		
		public void Deserialize(byte version_, string member_, object value_) 
		{
			// The case labels must match the names used in Serialize; any other name, including
			// members written by base.Serialize, goes to the base class.
			switch (member_) {
				case "Name":
					this.Name = (string)value_;
					break;
				case "UIKeys":
					this.UIKeys = (TagCollection)value_;
					break;
				case "ServerKeys":
					this.ServerKeys = (TagCollection)value_;
					break;
				case "Title":
					this.Title = (LocalizedString)value_;
					break;
				case "Body":
					this.Body = (LocalizedString)value_;
					break;
				case "Params":
					this.Params = (Dictionary<string, Expression>)value_;
					break;
				case "ChildErrors":
					this.ChildErrors = (List<ProtoServerError>)value_;
					break;
				default: 
					base.Deserialize(version_, member_, value_);
					break;
			}
		}
		
		public object ScriptGet(object key_) 
		{
			// Keys are matched by their string form and are case-sensitive. A null key falls
			// through to the exception.
			switch(key_ != null ? key_.ToString() : null) {
				case ("body"): return(this.Body);
				case ("child_errors"): return(this.ChildErrors);
				case ("name"): return(this.Name);
				case ("params"): return(this.Params);
				case ("server_keys"): return(this.ServerKeys);
				case ("title"): return(this.Title);
				case ("ui_keys"): return(this.UIKeys);
				default: throw new System.ArgumentException(key_ != null ? key_.ToString() : "<null>");
			}
		}
		
		public bool ScriptIsSet(object key_) 
		{
			// This checks only whether the key is known, so it returns true even when the field
			// behind it is null.
			switch(key_ != null ? key_.ToString() : null) {
				case ("body"): return(true);
				case ("child_errors"): return(true);
				case ("name"): return(true);
				case ("params"): return(true);
				case ("server_keys"): return(true);
				case ("title"): return(true);
				case ("ui_keys"): return(true);
				default: return(false);
			}
		}
		
		public bool ScriptTryGet(object key_, out object result_) 
		{
			// Uses the same key table as ScriptGet, but an unknown key gives false and a null
			// result instead of an exception.
			switch(key_ != null ? key_.ToString() : null) {
				case ("body"): { result_ = this.Body; return(true); }
				case ("child_errors"): { result_ = this.ChildErrors; return(true); }
				case ("name"): { result_ = this.Name; return(true); }
				case ("params"): { result_ = this.Params; return(true); }
				case ("server_keys"): { result_ = this.ServerKeys; return(true); }
				case ("title"): { result_ = this.Title; return(true); }
				case ("ui_keys"): { result_ = this.UIKeys; return(true); }
				default: { result_ = null; return(false); }
			}
		}
		
		public ServerErrorDisplayData Resolve(IScriptInspectable context, string uiKey, string serverKey)
		{
			// Children are resolved through this method too, so each level wraps the context again
			// and rebinds ui_key and server_key to the same values.
			Context envCtx = new Context(context);
			envCtx.Set("ui_key", uiKey);
			envCtx.Set("server_key", serverKey);
			return InternalResolve(envCtx, uiKey, serverKey);
		}

		private ServerErrorDisplayData InternalResolve(IScriptInspectable context, string uiKey, string serverKey)
		{
			// A null or empty key set accepts any key. For example, UIKeys {a, b} with uiKey "c"
			// returns Empty before any child is visited.
			if (UIKeys != null && UIKeys.Count > 0 && ! UIKeys.Contains(uiKey)) {
				return ServerErrorDisplayData.Empty;
			}
			
			if (ServerKeys != null && ServerKeys.Count > 0 && ! ServerKeys.Contains(serverKey)) {
				return ServerErrorDisplayData.Empty;
			}
			
			Context context2 = new Context(context);
			
			if (!string.IsNullOrEmpty(Name)) {
				// Binds this entry under its own Name so that the children's expressions can refer
				// to it.
				context2.Set(Name, this);
			}
			
			// If no child specifies data, this ends up holding the last child's result, or stays a
			// fresh value when there are no children.
			ServerErrorDisplayData nested = new ServerErrorDisplayData();
			if (ChildErrors != null) {
				for (int i = 0; i < ChildErrors.Count; ++i) {
					nested = ChildErrors[i].Resolve(context2, uiKey, serverKey);
					if (nested.SpecifiesAnyData) {
						break;
					}
				}
			}
			
			// Params is bound only after the children have been resolved, for evaluating this
			// entry's Title and Body.
			context2.Set("params", Params);
			// A Title or Body that is not configured becomes null in this entry's result.
			ServerErrorDisplayData me = new ServerErrorDisplayData() {
				Title = Title != null ? Title.Evaluate(context2) : null,
				Body = Body != null ? Body.Evaluate(context2) : null,
			};
			
			return nested.Merge(me);
		}
	}
}
