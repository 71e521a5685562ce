/*
 * Holds four padding edges as Expression values and moves them through two paths that share only
 * the public fields. The serializer path writes each non-null edge under a capitalized member name
 * and reads it back by that name. The script path exposes the same edges under lowercase keys. A
 * serialize round trip leaves an unset edge null, because nothing is written for it.
 */
using EVVONEX.Core.BFScript;
using EVVONEX.Core.Serialization;

namespace EVVONEX.PELMEVEL.ProtoData
{
    public class ProtoPadding : IBFSerializable, IBFSerializablePackageID, IScriptInspectable
    {
        #region Fields
        /// <summary>
        /// Left Attr
        /// </summary>
        [ProtoSchema("@left", Parse.As.Type)]
		public Expression Left;
		/// <summary>
        /// Right Attr
        /// </summary>
        [ProtoSchema("@right", Parse.As.Type)]
		public Expression Right;
		/// <summary>
        /// Top Attr
        /// </summary>
        [ProtoSchema("@top", Parse.As.Type)]
		public Expression Top;
		/// <summary>
        /// Bottom Attr
        /// </summary>
        [ProtoSchema("@bottom", Parse.As.Type)]
		public Expression Bottom;
		#endregion

		#region Methods
		public ProtoPadding()
		{
		}

		/// <summary>
		/// Deserialize ignores the version it is given, so every stored version is read the same
		/// way.
		/// </summary>
		public byte VERSION
		{
			get { return 0; }
		}

		string IBFSerializablePackageID.PackageID
		{
			get { return null; }
		}

		public void Serialize(IBFMemberSerializer serializer_)
		{
			if (Left != null)
			{
				serializer_.SerializeMember("Left", Left, null, false);
			}

			if (Right != null)
			{
				serializer_.SerializeMember("Right", Right, null, false);
			}

			if (Top != null)
			{
				serializer_.SerializeMember("Top", Top, null, false);
			}

			if (Bottom != null)
			{
				serializer_.SerializeMember("Bottom", Bottom, null, false);
			}
		}

		/// <summary>
		/// Member names must match the strings Serialize writes exactly. An unknown name is
		/// silently ignored, and a value that isn't an Expression makes the cast throw.
		/// </summary>
		public void Deserialize(byte version_, string member_, object value_)
		{
			switch (member_)
			{
				case "Left":
					Left = (Expression)value_;
					break;
				case "Right":
					Right = (Expression)value_;
					break;
				case "Top":
					Top = (Expression)value_;
					break;
				case "Bottom":
					Bottom = (Expression)value_;
					break;
			}
		}

	    public virtual void PostObjectDeserialize()
	    {
	    }

        public virtual void PreObjectSerialize()
	    {
	    }

	    public virtual bool MemberDeserializationError(string member_, System.Exception exception_)
	    {
	        return(false);
	    }

	    public object ScriptGet(object key_)
        {
            // Keys are matched by their ToString text and are case-sensitive, so "Left" fails. A
            // null key matches no case, reaches default and throws ArgumentException with
            // "<null>".
            switch(key_ != null ? key_.ToString() : null)
            {
                case "bottom":
                    return(Bottom);

                case "left":
                    return(Left);

                case "right":
                    return(Right);

                case "top":
                    return(Top);

                default:
                    throw(new System.ArgumentException(key_ != null ? key_.ToString() : "<null>"));
            }
        }

	    /// <summary>
	    /// Returns true for a known key even when its field is null, so it tests whether the key
	    /// exists, not whether the edge has a value.
	    /// </summary>
	    public bool ScriptIsSet(object key_)
        {
            switch(key_ != null ? key_.ToString() : null)
            {
                case "bottom":
                    return(true);

                case "left":
                    return(true);

                case "right":
                    return(true);

                case "top":
                    return(true);
            }

            return(false);
        }

	    /// <summary>
	    /// Returns true and the field, possibly null, for a known key. Any other key, including
	    /// null, gives false and null instead of throwing.
	    /// </summary>
	    public bool ScriptTryGet(object key_, out object result_)
        {
            switch(key_ != null ? key_.ToString() : null)
            {
                case "bottom":
                    result_ = (Bottom);
                    return(true);

                case "left":
                    result_ = (Left);
                    return(true);

                case "right":
                    result_ = (Right);
                    return(true);

                case "top":
                    result_ = (Top);
                    return(true);

                default:
                    result_ = null;
                    return(false);
            }
        }
		#endregion
    }
}
