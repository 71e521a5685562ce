/*
 * Holds one required-daily-mission rule: a set of category tags and how many daily missions
 * matching them are needed. The attributes map each field to a proto column, Serialize and
 * Deserialize move the fields by their PascalCase member names, and the script methods expose the
 * same four fields under snake_case keys. ProtoFinalize runs last and rejects a rule with no tags
 * or a count below one by throwing InvalidDataException.
 */
#define BF_CODE_GENERATOR

#pragma warning disable 1591

#region Using Directives

using System;

using System.Collections.Generic;

using System.Runtime.CompilerServices;

using EVVONEX.Core;

using EVVONEX.Core.BFScript;

using EVVONEX.Core.Serialization;

using Expression = EVVONEX.Core.BFScript.Expression;

#endregion

namespace EVVONEX.PELMEVEL.ProtoData
{
  /// <summary>
  /// Defines the number of daily_mission whose category matches the given category_tags required to complete the set.
  /// This is used to define the required number of daily missions in each category needed to fully complete the daily_mission quest.
  /// </summary>
  public class ProtoRequiredDailyQuestAmount : global::EVVONEX.PELMEVEL.ProtoData.ProtoObject, global::EVVONEX.Core.BFScript.IScriptInspectable, global::EVVONEX.Core.Serialization.IBFSerializable, global::EVVONEX.Core.Serialization.IBFSerializablePackageID
  {
    #region Constructors/Destructors

    public ProtoRequiredDailyQuestAmount() : base()
    {
      return;
    }

    #endregion

    #region Public Properties

    /// <summary>
    /// Name is also the text placed in both ProtoFinalize error messages, so a bad rule can be
    /// traced to its entry.
    /// </summary>
    [ProtoSchema("@name", Parse.As.Type, Import=false)]
    [ProtoName]
    public string Name;

    /// <summary>
    /// ProtoColumn definition: @category_tags
    /// </summary>
    [ProtoSchema("@category_tags", Parse.As.String)]
    public global::EVVONEX.Core.TagCollection CategoryTags;

    /// <summary>
    /// The number of matching daily missions required.
    /// ProtoColumn definition: @required_count
    /// </summary>
    [ProtoSchema("@required_count", Parse.As.Type)]
    public int RequiredCount;

    /// <summary>
    /// Params holds string-keyed Expression values matched by the @* schema pattern, and scripts
    /// read it under the key params.
    /// </summary>
    [ProtoSchema("@*", Parse.As.Type)]
    public global::System.Collections.Generic.Dictionary<string, global::EVVONEX.Core.BFScript.Expression> Params;

    #endregion

    #region IBFSerializable Members

    [global::EVVONEX.Core.BFScript.BFScriptHide]
    string global::EVVONEX.Core.Serialization.IBFSerializablePackageID.PackageID
    {
      get
      {
        // PackageID always returns null.
        return default(string);
      }
    }


    [global::EVVONEX.Core.BFScript.BFScriptHide]
    public byte VERSION
    {
      get
      {
        // VERSION is always 0, and Deserialize here never reads version_ beyond passing it to the
        // base class.
        return 0;
      }
    }

    public void Serialize(global::EVVONEX.Core.Serialization.IBFMemberSerializer serializer_)
    {
      // The base members are written before this class's members.
      base.Serialize(serializer_);
      // Null members are skipped, so Deserialize never sees them and the field keeps its default
      // of null.
      if (this.Name != null)
      {
        serializer_.SerializeMember("Name", this.Name);
      }
      if (this.CategoryTags != null)
      {
        serializer_.SerializeMember("CategoryTags", this.CategoryTags);
      }
      // A zero count is not written, which still round-trips because the field defaults to 0,
      // though ProtoFinalize rejects that value.
      if (this.RequiredCount != 0)
      {
        serializer_.SerializeMember("RequiredCount", this.RequiredCount);
      }
      if (this.Params != null)
      {
        serializer_.SerializeMember("Params", this.Params);
      }
      return;
    }

    public void Deserialize(byte version_, string member_, object value_)
    {
      // Cases use the names Serialize writes, not the snake_case script keys.
      switch (member_)
      {
        case "Name":
        {
          this.Name = ((string)(value_));
          break;
        }

        case "CategoryTags":
        {
          this.CategoryTags = ((global::EVVONEX.Core.TagCollection)(value_));
          break;
        }

        case "RequiredCount":
        {
          // Convert.ToInt32 turns a long 5 or the string "5" into 5 and a null value into 0. It
          // throws on out-of-range or non-numeric input.
          this.RequiredCount = global::System.Convert.ToInt32(value_);
          break;
        }

        case "Params":
        {
          this.Params = ((global::System.Collections.Generic.Dictionary<string, global::EVVONEX.Core.BFScript.Expression>)(value_));
          break;
        }

        default:
        {
          // Any name not listed here is handed to the base class.
          base.Deserialize(version_, member_, value_);
          break;
        }
      }
      return;
    }
#endregion

    #region IScriptInspectable Members

    public object ScriptGet(object key_)
    {
      // The key is compared by its ToString text, so a non-string key whose text matches still
      // works, while a null key matches no case.
      switch (((key_ != null) ? key_.ToString() : null))
      {
        case "category_tags":
        {
          return this.CategoryTags;
        }

        case "name":
        {
          return this.Name;
        }

        case "params":
        {
          return this.Params;
        }

        case "required_count":
        {
          return this.RequiredCount;
        }

        default:
        {
          // An unknown or null key throws, and the message carries the key text or "<null>".
          throw new global::System.ArgumentException(((key_ != null) ? key_.ToString() : "<null>"));
        }
      }
    }

    /// <summary>
    /// The four known keys report true even when their value is null or zero.
    /// </summary>
    public bool ScriptIsSet(object key_)
    {
      switch (((key_ != null) ? key_.ToString() : null))
      {
        case "category_tags":
        {
          return true;
        }

        case "name":
        {
          return true;
        }

        case "params":
        {
          return true;
        }

        case "required_count":
        {
          return true;
        }

        default:
        {
          return false;
        }
      }
    }

    /// <summary>
    /// This is the non-throwing counterpart of ScriptGet, with the same four keys.
    /// </summary>
    public bool ScriptTryGet(object key_, out object result_)
    {
      switch (((key_ != null) ? key_.ToString() : null))
      {
        case "category_tags":
        {
          result_ = this.CategoryTags;
          return true;
        }

        case "name":
        {
          result_ = this.Name;
          return true;
        }

        case "params":
        {
          result_ = this.Params;
          return true;
        }

        case "required_count":
        {
          result_ = this.RequiredCount;
          return true;
        }

        default:
        {
          // An unknown key leaves result_ null and returns false.
          result_ = default(object);
          return false;
        }
      }
    }

    /// <summary>
    /// Finalize function that is called at the end of the PostProcess step
    /// This is done after all references have been set in the Column
    /// </summary>
    [ProtoFinalize]
    public void ProtoFinalize(global::EVVONEX.Core.BFScript.Context context_, global::System.Action<object> remove_)
    {
      // A null or empty TagCollection fails here, so a rule with no categories never survives
      // loading.
      if (this.CategoryTags == null || this.CategoryTags.Count == 0)
      {
        throw new global::System.IO.InvalidDataException(string.Format("required_daily_quest_categories \'{0}\' must specify at least one category_tags.", this.Name));
      }
      // A count of 0 or -3 is rejected, while 1 passes.
      if (this.RequiredCount <= 0)
      {
        throw new global::System.IO.InvalidDataException(string.Format("required_daily_quest_categories \'{0}\' does not specify a positive non-zero required_count.", this.Name));
      }
    }

    #endregion
  } // db: column
} // namespace EVVONEX.PELMEVEL.ProtoData
