/*
 * The base definition of a value declared in proto data. Its ProtoSchema attributes bind data
 * attributes and children to fields: name, laziness, a dependency expression, display strings, a
 * change effect, free-form parameter expressions, tags and admin metadata. Subclasses supply the
 * live value by overriding CreateValueInstance, because the base version throws. SetupSkipIf lets
 * a created value skip serialization while it still equals its literal initial value. Serialize
 * writes only members that differ from their defaults, and Deserialize restores those names and
 * passes any other name to the base.
 */
using System;
using System.Collections.Generic;
using EVVONEX.Core;
using EVVONEX.Core.BFScript;
using EVVONEX.Core.Localization;
using EVVONEX.Core.Serialization;
using EVVONEX.Core.Values;
using EVVONEX.Core.Math;
using EVVONEX.PELMEVEL.ProtoData;
using EVVONEX.PELMEVEL.Sim;
using EVVONEX.PELMEVEL.RPG;
using EVVONEX.PELMEVEL;

namespace EVVONEX.PELMEVEL.RPG
{
    public class ProtoValue : ProtoObject, IBFSerializable, EVVONEX.Core.Serialization.IBFSerializablePackageID, IProtoValue
    {
        [EVVONEX.PELMEVEL.ProtoData.ProtoSchema("@name", EVVONEX.PELMEVEL.ProtoData.Parse.As.Type)]
		public string Name { get; set; }

        /// <summary>
        /// Starts true and is serialized only when false, so an unset value round-trips as true.
        /// </summary>
        [EVVONEX.PELMEVEL.ProtoData.ProtoSchema("@lazy", EVVONEX.PELMEVEL.ProtoData.Parse.As.Type)]
		public bool LazyDefault = true;

		/// <summary>
		/// Subclasses may override this to ignore LazyDefault.
		/// </summary>
		public virtual bool Lazy { get { return LazyDefault; } }

        [ProtoSchema("@depends_on", Parse.As.Type)]								
		public Expression DependsOn;

		[ProtoSchema("@cs_modify", Parse.As.Type)]								
		public bool CsModify;

        [ProtoSchema("@friendly_name", Parse.As.Type)]                          
		public LocalizedString FriendlyName;

        [ProtoSchema("@friendly_description", Parse.As.Type)]                   
		public LocalizedString FriendlyDescription;

        [ProtoSchema("@shop_category", Parse.As.Type)]							
		public string ShopCategory;

        [ProtoSchema("@icon", Parse.As.Type)]									
		public string Icon;

        [ProtoSchema("@sound", Parse.As.Type)]									
		public string Sound;

        [ProtoSchema(".on_change", Parse.As.Type)]                              
		public ProtoEffect OnChange;

		/// <summary>
		/// Param&lt;T&gt; reads named expressions from this dictionary and evaluates them against a
		/// context.
		/// </summary>
		[ProtoSchema("@*", Parse.As.Type)]										
		public Dictionary<string, Expression> Params;

        [ProtoSchema("tags", Parse.As.String)]                                  
		public TagCollection Tags;

		/// <summary>
		/// Holds admin metadata as expressions. Evaluate turns them into a plain argument
		/// dictionary for one context.
		/// </summary>
		public class AdminInfo : IBFSerializable, EVVONEX.Core.Serialization.IBFSerializablePackageID
        {
			[ProtoSchema("@type", Parse.As.Type)]								
			public string Type;

			[ProtoSchema("@values", Parse.As.Type)]								
			public Expression Values; 

			[ProtoSchema("@default", Parse.As.Type)]							
			public Expression Default; 

			[ProtoSchema("@step", Parse.As.Type)]								
			public Expression Step; 

			[ProtoSchema("@min", Parse.As.Type)]								
			public Expression Min; 

			[ProtoSchema("@max", Parse.As.Type)]								
			public Expression Max;

			public byte VERSION { get { return 0; } }
        
			string EVVONEX.Core.Serialization.IBFSerializablePackageID.PackageID { get { return null; } }
        
			/// <summary>
			/// Each member is written only when non-null. A missing member deserializes back to
			/// null.
			/// </summary>
			public void Serialize(EVVONEX.Core.Serialization.IBFMemberSerializer serializer_)
			{
				if (Type != null)
				{
					serializer_.SerializeMember("Type", Type);
				}
        
				if (Values != null)
				{
					serializer_.SerializeMember("Values", Values);
				}
        
				if (Default != null)
				{
					serializer_.SerializeMember("Default", Default);
				}
        
				if (Step != null)
				{
					serializer_.SerializeMember("Step", Step);
				}
        
				if (Min != null)
				{
					serializer_.SerializeMember("Min", Min);
				}
        
				if (Max != null)
				{
					serializer_.SerializeMember("Max", Max);
				}
			}
        
			public void Deserialize(byte version_, string member_, object value_)
			{
				// There is no default branch, so member names not listed here are ignored.
				switch (member_)
				{
				case "Type":
					Type = ((string)value_);
					break;
        
				case "Values":
					Values = ((Expression)value_);
					break;
        
				case "Default":
					Default = ((Expression)value_);
					break;
        
				case "Step":
					Step = ((Expression)value_);
					break;
        
				case "Min":
					Min = ((Expression)value_);
					break;
        
				case "Max":
					Max = ((Expression)value_);
					break;
				}
			}
			
			#region IBFSerializable Custom Overrides
			public virtual void PostObjectDeserialize()
			{
			}

			public virtual void PreObjectSerialize()
			{
			}

			public virtual bool MemberDeserializationError(string member_, Exception exception_)
			{
				return false;
			}
			#endregion

			/// <summary>
			/// Maps bool to "bool", FixedPointNumber or long to "number", and string to "string".
			/// Any other type, int for example, throws ArgumentException.
			/// </summary>
			public string ToAdminType(Type type_)
			{
				if (type_ == typeof(bool))
					return "bool";

				if (type_ == typeof(EVVONEX.Core.Math.FixedPointNumber) || type_ == typeof(long))
					return "number";

				if (type_ == typeof(string))
					return "string";

				throw new ArgumentException("type_");
			}

			public Dictionary<string, object> Evaluate(string name_,
													   IScriptInspectable context_)
			{
				// The capacity 7 covers "name" plus the six optional entries. "name" is always
				// present, and each other entry appears only for a non-null member. For example,
				// Type "number" with only Min set gives {name, type, min}.
				Dictionary<string, object> args = new Dictionary<string, object>(7){{ "name", name_ }};

				if (Type != null)
					args["type"] = Type;

				if (Values != null)
					args["values"] = Values.Evaluate(context_);

				if (Default != null)
					args["default"] = Default.Evaluate(context_);

				if (Step != null)
					args["step"] = Step.Evaluate(context_);

				if (Min != null)
					args["min"] = Min.Evaluate(context_);

				if (Max != null)
					args["max"] = Max.Evaluate(context_);

				return args;
			}
		}

		/// <summary>
		/// Null unless the data has an admin child. AdminInfo.Evaluate builds the admin arguments
		/// from it.
		/// </summary>
		[ProtoSchema(".admin", Parse.As.Type)]									
		public AdminInfo Admin;

		public T Param<T>(string name_, IScriptInspectable context_,
						  T default_ = default(T))
		{
			// A name missing from Params gives a null expression, which is passed to EvaluateAs
			// together with default_.
			return Params.GetOrDefault(name_, null).EvaluateAs(context_, default_);
		}

		public virtual IGettable CreateValueInstance(IScriptInspectable context_, Simulation simulation_,
													 CallbackToken dependencyToken_)
		{
			// The base definition cannot build a value, so only subclasses that override this
			// produce instances.
			throw new NotSupportedException();
		}

		public virtual IGettable CreateValueInstance<T>(IScriptInspectable context_,
														Simulation simulation_,
														CallbackToken dependencyToken_)
			where T : struct
		{
			// T is not used here. The call forwards to the non-generic overload unless a subclass
			// overrides it.
			return CreateValueInstance(context_, simulation_, dependencyToken_);
		}

		public virtual bool CanEvaluateDependencies(IScriptInspectable context_)
		{
			IBindable[] ret;
			// True when there is no dependency, or when DependsOn evaluates to an IBindable array
			// in this context. The evaluated array itself is discarded.
			return DependsOn == null ||
				DependsOn.TryEvaluateAsArray<IBindable>(context_, out ret);
		}

		public virtual Expression[] GetDependencies()
		{
			// Returns zero or one expression, since DependsOn is the only dependency source.
			return (DependsOn != null)
				? new[] { DependsOn }
				: new Expression[0];
		}

		protected static void SetupSkipIf<T>(IScriptInspectable context_,
											 object value_,
											 Expression initial_,
											 T default_ = default(T))
		{
			// Only a literal or null initial expression sets SkipIf. Any other expression leaves
			// SkipIf untouched. The value must also be both ISerializableValue and IGettable.
			if (initial_ is LiteralExpression || initial_ == null)
			{
				ISerializableValue serializable = value_ as ISerializableValue;
				IGettable gettable = value_ as IGettable;

				if (serializable != null && gettable != null)
				{
					// The initial value is evaluated once and captured. SkipIf compares it with
					// the current value each time it is called, so a value whose initial literal
					// is 0 is skipped while it still reads 0.
					T initial = initial_.EvaluateAs(context_, default_);
					serializable.SkipIf = () => { return ScriptFunctions.EqualTo(gettable.Get(), initial); };
				}
			}
		}

        public byte VERSION         { get { return 0; } }

        /// <summary>
        /// False by default. Subclasses override this to mark their values as serializable.
        /// </summary>
        public virtual bool Serializable    { get { return false; } }

        string EVVONEX.Core.Serialization.IBFSerializablePackageID.PackageID { get { return null; } }

        
        public void Serialize(EVVONEX.Core.Serialization.IBFMemberSerializer serializer_)
        {
            base.Serialize(serializer_);
            
            if (Name != null)
            {
                serializer_.SerializeMember("Name", Name);
            }
    
            // Each member is written only when it differs from its field default: false for
            // LazyDefault, true for CsModify, non-null for references.
            if (LazyDefault != true)
            {
                serializer_.SerializeMember("LazyDefault", LazyDefault);
            }
    
            if (DependsOn != null)
            {
                serializer_.SerializeMember("DependsOn", DependsOn);
            }
    
            if (CsModify != false)
            {
                serializer_.SerializeMember("CsModify", CsModify);
            }
    
            if (FriendlyName != null)
            {
                serializer_.SerializeMember("FriendlyName", FriendlyName);
            }
    
            if (FriendlyDescription != null)
            {
                serializer_.SerializeMember("FriendlyDescription", FriendlyDescription);
            }
    
            if (ShopCategory != null)
            {
                serializer_.SerializeMember("ShopCategory", ShopCategory);
            }
    
            if (Icon != null)
            {
                serializer_.SerializeMember("Icon", Icon);
            }
    
            if (Sound != null)
            {
                serializer_.SerializeMember("Sound", Sound);
            }
    
            if (OnChange != null)
            {
                serializer_.SerializeMember("OnChange", OnChange);
            }
    
            if (Params != null)
            {
                serializer_.SerializeMember("Params", Params);
            }
    
            if (Tags != null)
            {
                serializer_.SerializeMember("Tags", Tags);
            }
    
            if (Admin != null)
            {
                serializer_.SerializeMember("Admin", Admin);
            }
        }
        
        public void Deserialize(byte version_, string member_, object value_)
        {
            switch(member_)
            {
            case "Name":
                Name = ((string)value_);
                
                break;

            case "LazyDefault":
                // The unboxing cast requires a boxed bool. Any other type throws
                // InvalidCastException.
                LazyDefault = ((bool)value_);
                
                break;

            case "DependsOn":
                DependsOn = ((Expression)value_);
                
                break;

            case "CsModify":
                CsModify = ((bool)value_);
                
                break;

            case "FriendlyName":
                FriendlyName = ((LocalizedString)value_);
                
                break;

            case "FriendlyDescription":
                FriendlyDescription = ((LocalizedString)value_);
                
                break;

            case "ShopCategory":
                ShopCategory = ((string)value_);
                
                break;

            case "Icon":
                Icon = ((string)value_);
                
                break;

            case "Sound":
                Sound = ((string)value_);
                
                break;

            case "OnChange":
                OnChange = ((ProtoEffect)value_);
                
                break;

            case "Params":
                Params = ((Dictionary<string, Expression>)value_);
                
                break;

            case "Tags":
                Tags = ((TagCollection)value_);
                
                break;

            case "Admin":
                Admin = ((AdminInfo)value_);
                
                break;

            default:
                // Names not matched here go to ProtoObject's deserializer, so the base fields
                // restore through the same call.
                base.Deserialize(version_, member_, value_);
                
                break;
            }
        }
    }
}
