/*
 * Rebuilds an object graph from one or more binary packages, each read from its own stream, with
 * exactly one package flagged as the root. Each package header is parsed into a Package: its type
 * table, type versions, string table, optional redirects and the start offset of every stored
 * reference. Objects are then built in three passes over all packages. DeserializeRawObjects
 * creates each referenced object and puts PackageReference placeholders where it meets links.
 * ResolveReferences swaps those placeholders for real objects and fills members, list items and
 * dictionary entries, and RunPostObjectDeserialization runs the post hooks. DeserializeObject and
 * DeserializeReference are a separate recursive reader, used only when the root package stores no
 * references.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;

namespace EVVONEX.Core.Serialization
{
	public class BFDeserializer
	{
		/// <summary>
		/// Parsed header of one package, plus the lookup tables shared by every pass; Stream and
		/// Reader stay open and are re-positioned by later passes.
		/// </summary>
		private class Package
		{
			public string ID;
			public bool IsDefault;
			public Type[] Types;
			/// <summary>
			/// Maps each resolved type back to its table index; element type IDs are compared
			/// against it to decide whether a value needs Convert.ChangeType.
			/// </summary>
			public Dictionary<Type, int> TypeIndices;
			public Dictionary<ushort, byte> Versions;
			public string[] Strings;
			/// <summary>
			/// Reference IDs whose object is supplied by the caller instead of read from the
			/// stream; set only for package version 2 or higher, so it can be null.
			/// </summary>
			public Dictionary<int, object> Redirects;
			/// <summary>
			/// One slot per stored reference: the built object, a PackageReference placeholder, a
			/// DeserializationError, or null for redirected IDs.
			/// </summary>
			public object[] References;
			/// <summary>
			/// Stream position of each reference body, just after its Int32 length prefix.
			/// </summary>
			public long[] ReferenceSeekIndices;
			/// <summary>
			/// Created lazily by DeserializeReference to remember where to resume reading after a
			/// nested reference is read.
			/// </summary>
			public Stack<long> ReadIndexStack;
			public Stream Stream;
			public BinaryReader Reader;

			//Version 0 Used Reference IDs Of Type ushort, as opposed to int in later versions
			private bool _shortRefIDs;

			/// <summary>
			/// Reads the header fields in a fixed order: version, ID, default flag, type table,
			/// type versions, strings, redirects (version 2 and up), then the reference table.
			/// </summary>
			public Package(BFSerializableTypeRegistry types_, Stream stream_, Dictionary<string, object> redirects_)
			{
				Stream = stream_;
				Reader = new BinaryReader(stream_);

				byte version = Reader.ReadVersion();
				_shortRefIDs = version == 0;

				ID = Reader.ReadString();
				IsDefault = Reader.ReadBoolean();

				//Types
				var typeCount = Reader.ReadTypeID();
				Types = new Type[typeCount];
				TypeIndices = new Dictionary<Type, int>(typeCount);
				for (int i = 0; i < typeCount; ++i)
				{
					var membersLength = Reader.ReadInt32();
					// Each type entry is an Int32 that the registry maps to a Type; a null result
					// is kept in the table so indices stay aligned, and it only fails later, as
					// "Unknown Type", if that index is used.
					var type = types_.GetType(membersLength);
					Types[i] = type;
					if (type != null)
					{
						TypeIndices[type] = i;
					}
				}

				//Versions
				ushort versionCount = Reader.ReadTypeID();
				Versions = new Dictionary<ushort, byte>();
				for (int i = 0; i < versionCount; ++i)
				{
					// C# evaluates the indexer argument before the right-hand side, so the type ID
					// is read before its version byte, matching the stream order.
					Versions[Reader.ReadTypeID()] = Reader.ReadVersion();
				}

				//Strings
				var stringCount = Reader.ReadStringID();
				Strings = new string[stringCount];
				for (ushort i = 0; i < stringCount; ++i)
				{
					try
					{
						Strings[i] = Reader.ReadString();
					}
					catch (Exception e_)
					{
						// Wraps the failure with the index of the string that broke, e.g. "Failed
						// to deserialize string 3".
						throw new InvalidOperationException("Failed to deserialize string " + (i), e_);
					}
				}

				//Version 2 or Higher
				if(version >= 2)
				{
					//Redirects
					var redirectCount = Reader.ReadCount();
					Redirects = new Dictionary<int, object>(redirectCount);
					for (int i = 0; i < redirectCount; ++i)
					{
						var redirectedRefID = ReadReferenceID();
						var redirectID = Reader.ReadString();
						// Dictionary.Add throws on a duplicate reference ID; the stored value is
						// whatever the caller registered under the redirect name.
						Redirects.Add(redirectedRefID, redirects_.GetOrDefault(redirectID));
					}
				}

				//References
				var referenceCount = ReadReferenceID();
				// Each reference entry needs at least a 4-byte length, so e.g. 40 bytes left
				// allows at most 10 references; a larger or negative count is rejected before any
				// arrays are allocated.
				if (referenceCount < 0 || referenceCount > (Stream.Length - Stream.Position) / sizeof(Int32))
				{
					throw new InvalidOperationException("Reference count exceeds package data");
				}
				References = new object[referenceCount];
				ReferenceSeekIndices = new long[referenceCount];
				for (int i = 0; i < referenceCount; ++i)
				{
					// The Int32 is the body length; the position after it is recorded, then the
					// body is skipped by seeking forward from the current position.
					var seekIndex = Reader.ReadInt32();
					ReferenceSeekIndices[i] = stream_.Position;
					Stream.Seek(seekIndex, SeekOrigin.Current);
				}
			}

			/// <summary>
			/// Advances Reader Cursor
			/// </summary>
			public int ReadReferenceID()
			{
				// Version 0 packages store reference IDs as UInt16 and later versions as Int32, so
				// every reference ID in a package must be read through here to stay aligned.
				return _shortRefIDs ? Reader.ReadUInt16() : Reader.ReadInt32();
			}
		}

		/// <summary>
		/// Stored in a reference slot in place of an object whose read failed, so one bad object
		/// does not stop the others; its exception is rethrown when that slot is read.
		/// </summary>
		private class DeserializationError
		{
			public Exception exception;

			public DeserializationError(Exception e_)
			{
				exception = e_;
			}
		}

		/// <summary>
		/// References the reference id in a package
		/// When deserializing object references, you may only get back
		/// a reference to another package if the package hasn't been deserialized yet
		/// This is because all references need to be deserialized (and redirected) individually
		/// prior to running deserialization of object members.
		/// Thus, a one pass resolution isn't always possible and will be resolved
		/// to the correct reference once all packages have been deserialized
		/// </summary>
		private class PackageReference
		{
			/// <summary>
			/// A cross-package link recorded in the first pass, when the target object may not
			/// exist yet; ResolveReferences and followed reads replace it with the target object.
			/// </summary>
			public const int InvalidRefID = int.MaxValue;
			public string packageID;
			public int refID;
		}

		private BFSerializableTypeRegistry _typeRegistry;
		/// <summary>
		/// Every package keyed by its ID; Reference type IDs look up their target package here.
		/// </summary>
		private Dictionary<string, Package> _packages;
		/// <summary>
		/// Current package for the recursive DeserializeObject path; Reference reads switch it and
		/// restore it from _packageIDStack.
		/// </summary>
		private Package _package;
		private Package _rootPackage;
		private string _packageID;
		private Stack<string> _packageIDStack = new Stack<string>();

		private BFDeserializer()
		{
		}

		/// <summary>
		/// Reads an Int32 length and rejects it if it is negative or larger than the bytes left,
		/// e.g. 100 with 60 remaining throws before ReadBytes runs.
		/// </summary>
		private static int ReadLength(BinaryReader reader)
		{
			Int32 length = reader.ReadInt32();
			if (length < 0 || length > reader.BaseStream.Length - reader.BaseStream.Position)
			{
				throw new InvalidOperationException("Length exceeds remaining data");
			}
			return length;
		}

		/// <summary>
		/// Bounds check for a reference ID against the target package's reference table.
		/// </summary>
		private static void CheckReferenceID(Package package, int refID)
		{
			if (refID < 0 || refID >= package.References.Length)
			{
				throw new InvalidOperationException("refID out of range");
			}
		}

		public static T Deserialize<T>(BFSerializableTypeRegistry types_, byte[] bytes_)
		{
			return Deserialize<T>(types_, null, bytes_);
		}

		/// <summary>
		/// Splits a container into package streams: one byte package count (so at most 255), then
		/// each package as an Int32 length and that many bytes. A null array returns default(T).
		/// </summary>
		public static T Deserialize<T>(BFSerializableTypeRegistry types_, Dictionary<string, object> redirects_, byte[] bytes_)
		{
			if (bytes_ == null) { return default(T); }

			var reader = new BinaryReader(new MemoryStream(bytes_));

			byte packageCount = reader.ReadByte();
			var streams = new Stream[packageCount];
			for (byte i = 0; i < packageCount; ++i)
			{
				Int32 length = ReadLength(reader);
				byte[] bytes = reader.ReadBytes(length);
				streams[i] = new MemoryStream(bytes);
			}

			return Deserialize<T>(types_, redirects_, streams);
		}

		public static T Base64DecodeAndDeserialize<T>(BFSerializableTypeRegistry types_, string string_)
		{
			return Base64DecodeAndDeserialize<T>(types_, null, string_);
		}

		public static T Base64DecodeAndDeserialize<T>(BFSerializableTypeRegistry types_, Dictionary<string, object> redirects_, string string_)
		{
			byte[] bytes = System.Convert.FromBase64String(string_);
			return Deserialize<T>(types_, redirects_, bytes);
		}

		public static T Deserialize<T>(BFSerializableTypeRegistry types_, params Stream[] streams_)
		{
			return Deserialize<T>(types_, null, streams_);
		}

		/// <summary>
		/// Main entry: every stream becomes a Package, exactly one must be flagged default (the
		/// root), and package IDs must be unique or Dictionary.Add throws.
		/// </summary>
		public static T Deserialize<T>(BFSerializableTypeRegistry types_, Dictionary<string, object> redirects_, params Stream[] streams_)
		{
			if (types_ == null) { throw new ArgumentNullException("types_"); }
			if (streams_.Length < 1) { throw new ArgumentException("streams_.Length < 1"); }

			//Create Instance of Deserializer to Start Serialization
			var deserializer = new BFDeserializer();
			deserializer._packages = new Dictionary<string, Package>();
			deserializer._typeRegistry = types_;

			foreach (Stream stream in streams_)
			{
				var package = new Package(types_, stream, redirects_);
				if (package.IsDefault)
				{
					//Should only ever have one default package
					if (null != deserializer._rootPackage)
					{
						throw new InvalidOperationException("Multiple root packages");
					}
					deserializer._rootPackage = package;
				}
				deserializer._packages.Add(package.ID, package);
			}

			if (deserializer._rootPackage == null)
			{
				throw new InvalidOperationException("No root package");
			}

			// Both fields must point at the root before the passes start, because the
			// DeserializeObject fallback reads through _package.
			deserializer._package = deserializer._rootPackage;
			deserializer._packageID = deserializer._rootPackage.ID;

			// These passes must run in this order: objects must exist before links are resolved
			// and members filled, and members must be filled before post hooks run.
			deserializer.DeserializeRawObjects();
			deserializer.ResolveReferences();
			deserializer.RunPostObjectDeserialization();

			// The root object is reference 0 of the root package; if the root stores no
			// references, the value is read inline from where the header parse left the stream.
			var rootResult = deserializer._rootPackage.References.Length > 0 ?
				deserializer._rootPackage.References[0] :
				deserializer.DeserializeObject();
			// A failed root reference surfaces here as its original exception instead of an
			// invalid cast.
			var deserializeError = rootResult as BFDeserializer.DeserializationError;
			if (deserializeError != null)
			{
				throw deserializeError.exception;
			}
			return (T)rootResult;
		}

		#region Pre Object Instantiation Pass
		/// <summary>
		/// Initial pass to pre-deserialize the raw objects prior to instantiating actual objects
		/// This is done because it's possible for objects to have references to each other
		/// and by pre-deserializing prior to running the constructors for the derived objects,
		/// we can restore references to said objects prior to running additional code on the
		/// object instances, thus potentially unlocking restored references
		/// </summary>
		private void DeserializeRawObjects()
		{
			// Seeks to each reference body and creates its object with followRefs false, so links
			// become PackageReference placeholders instead of reading slots that may not be built
			// yet.
			foreach (var kv in _packages)
			{
				var package = kv.Value;
				for (int i = 0; i < package.ReferenceSeekIndices.Length; ++i)
				{
					//Skip Redirected References
					if (null != package.Redirects &&
					    package.Redirects.ContainsKey(i))
					{
						// Redirected slots stay null; every lookup checks Redirects first and uses
						// the caller's object.
						continue;
					}

					try
					{
						package.Reader.BaseStream.Seek(package.ReferenceSeekIndices[i], SeekOrigin.Begin);
						package.References[i] =  DeserializeRawObject(package, followRefs: false);
					}
					catch (Exception exception)
					{
						package.References[i] = new DeserializationError(exception);
					}
				}
			}
		}
		#endregion

		#region Reference Resolution Pass
		/// <summary>
		/// Run pass to resolve references, 
		/// This pass prevents previous references in the package from being garbage collected
		/// by allowing all the object references to point to the proper data structures
		/// after redirects have been resolved.
		/// </summary>
		private void ResolveReferences()
		{
			// Walks each slot from last to first; a failure in one slot replaces only that slot
			// with a DeserializationError.
			foreach (var kv in _packages)
			{
				var package = kv.Value;
				for (int i = package.References.Length - 1; i >= 0; --i)
				{
					try
					{
						var reference = package.References[i];

						if (reference is PackageReference)
						{
							//Keep following the references until it's resolved
							while (package.References[i] is PackageReference)
							{
								// The loop re-checks the slot after each step, so a chain A to B
								// to C collapses to C's object; a redirect on the target package
								// takes precedence over its stored slot.
								var packageReference = (package.References[i] as PackageReference);
								var refPackage = _packages[packageReference.packageID];
								object redirect;
								package.References[i] = null != refPackage.Redirects && refPackage.Redirects.TryGetValue(packageReference.refID, out redirect) ?
									redirect : refPackage.References[packageReference.refID];
							}
						}
						//IBFSerializables deserialized from raw reflection data
						//Reference Resolution Passes for Children
						else if(reference is IBFSerializable)
						{
							package.Reader.BaseStream.Seek(package.ReferenceSeekIndices[i], SeekOrigin.Begin);
							// Seeking to the body start lets DeserializeBFSerializableChildren
							// re-read the type ID and then the members that the first pass
							// skipped.
							DeserializeBFSerializableChildren(package, (reference as IBFSerializable));
						}
						else if(	reference is IList && 
									!(reference is byte[]))
						{
							package.Reader.BaseStream.Seek(package.ReferenceSeekIndices[i], SeekOrigin.Begin);
							// Byte arrays are excluded because they are IList but were read in
							// full in the first pass; other lists were created empty and are
							// filled here.
							DeserializeListEntries(package, (reference as IList));
						}
						else if (reference is IDictionary)
						{
							package.Reader.BaseStream.Seek(package.ReferenceSeekIndices[i], SeekOrigin.Begin);
							DeserializeDictionaryEntries(package, reference as IDictionary);
						}
					}
					catch (Exception exception)
					{
						package.References[i] = new DeserializationError(exception);
					}
				}
			}
		}
		#endregion

		#region Post Object Instantiation Pass
		/// <summary>
		/// Calls PostObjectDeserialize on every serializable slot, with all non-root packages first
		/// and the root last.
		/// </summary>
		private void RunPostObjectDeserialization()
		{
			foreach (var kv in _packages)
			{
				var package = kv.Value;

				if(package != _rootPackage)
				{
					RunPostObjectDeserialization(package);
				}
			}

			//Run Root Package Last
			RunPostObjectDeserialization(_rootPackage);
		}

		private void RunPostObjectDeserialization(Package package)
		{
			// Runs in reverse index order, the same order ResolveReferences used; non-serializable
			// and error slots are skipped.
			for (int i = package.References.Length - 1; i >= 0; --i)
			{
				var serializable = package.References[i] as IBFSerializable;
				if (serializable != null)
				{
					serializable.PostObjectDeserialize();
				}
			}
		}
		#endregion

		#region Deserialization Methods
		private ushort ReadTypeID()
		{
			return _package.Reader.ReadTypeID();
		}

		private byte ReadVersion()
		{
			return _package.Reader.ReadVersion();
		}

		/// <summary>
		/// Read Reference ID
		/// Depending on Version of the Package, may read UInt16 or Int32
		/// </summary>
		private int ReadReferenceID()
		{
			return _package.ReadReferenceID();
		}

		private ushort ReadStringID()
		{
			return _package.Reader.ReadStringID();
		}

		private ushort ReadCount()
		{
			return _package.Reader.ReadCount();
		}

		private string ReadPackageID()
		{
			return _package.Reader.ReadPackageID();
		}

		/// <summary>
		/// Return deserialized string by given string id
		/// </summary>
		private object DeserializeString(Package package, ushort stringID)
		{
			// ushort.MaxValue is the marker for a null string; any other ID must index the string
			// table.
			if (stringID == ushort.MaxValue)
			{
				return null;
			}

			if (stringID >= package.Strings.Length)
			{
				throw new InvalidOperationException("stringID >= _strings.Length");
			}

			return package.Strings[stringID];
		}

		private void DeserializeBFSerializableChildren(Package package, IBFSerializable serializable)
		{
			ushort typeID = package.Reader.ReadTypeID();
			DeserializeBFSerializableChildren(package, serializable, typeID);
		}

		/// <summary>
		/// Reads a member count, then for each member a string-table name and a value read with
		/// followRefs true, passing the type's recorded version to Deserialize. If
		/// MemberDeserializationError returns true the error is swallowed and the next member is
		/// read.
		/// </summary>
		private void DeserializeBFSerializableChildren(Package package, IBFSerializable serializable, ushort typeID)
		{
			byte version = package.Versions.GetOrDefault(typeID, (byte)0);

			ushort count = package.Reader.ReadCount();
			for (int i = 0; i < count; ++i)
			{
				ushort memberID = package.Reader.ReadStringID();
				if (memberID >= package.Strings.Length)
				{
					throw new System.InvalidOperationException("memberID >= _package.Members.Length");
				}

				string member = package.Strings[memberID];

				try
				{
					var value = DeserializeRawObject(package, followRefs: true);
					serializable.Deserialize(version, member, value);
				}
				catch (Exception exception)
				{
					if (!serializable.MemberDeserializationError(member, exception))
					{
						throw new System.InvalidOperationException(
							string.Format("Failed to deserialize member: {0}.{1}", serializable.GetType().DeclarationName(), member),
							exception);
					}
				}
			}
		}

		/// <summary>
		/// Body layout is list type ID (discarded), count, an element type ID only for value-type
		/// elements, then the items; strings use the String ID without reading one from the stream.
		/// </summary>
		private void DeserializeListEntries(Package package, IList list)
		{
			//Read Type Of Values, Values in List Follow Rules Of Post Reference Resolution Deserializtion For Children
			// - Hard Follow Reference IDs
			package.Reader.ReadTypeID();

			ushort count = package.Reader.ReadCount();
			if (count > 0)
			{
				bool isArray = list.GetType().IsArray;

				// Arrays give their element type directly; otherwise the first generic argument is
				// taken as the element type.
				Type itemType = list.GetType().GetElementType() ?? list.GetType().GetGenericArguments()[0];
				ushort itemTypeID = BFTypeIDs.None;

				if (itemType == typeof(string))
				{
					itemTypeID = BFTypeIDs.String;
				}
				else if (itemType.IsValueType)
				{
					itemTypeID = package.Reader.ReadTypeID();
				}

				//Changing Types From One To Other
				bool needsConvert = itemTypeID != BFTypeIDs.None && itemTypeID != package.TypeIndices.GetOrDefault(itemType, -1);

				for (int i = 0; i < count; ++i)
				{
					object item = DeserializeRawObject(package, itemTypeID);

					if (needsConvert)
					{
						try
						{
							item = Convert.ChangeType(item, itemType);
						}
						catch
						{
							throw;
						}
					}

					if (isArray)
					{
						// Arrays were created at full length, so items are assigned by index;
						// other lists were created empty and are appended to.
						list[i] = item;
					}
					else
					{
						list.Add(item);
					}
				}
			}
		}

		/// <summary>
		/// Same layout as lists but with separate key and value type IDs, each read only when that
		/// side is a non-string value type; string keys or values use the String ID.
		/// </summary>
		private void DeserializeDictionaryEntries(Package package, IDictionary dict)
		{
			var dictType = dict.GetType();

			//Read Type Of Pairs, Values in Dictionary Follow Rules Of Post Reference Resolution Deserializtion For Children
			// - Hard Follow Reference IDs
			package.Reader.ReadTypeID();
			
			ushort count = package.Reader.ReadCount();
			if (count > 0)
			{
				Type keyType = dictType.GetGenericArguments()[0];
				ushort keyTypeID = BFTypeIDs.None;
				if (keyType == typeof(string))
				{
					keyTypeID = BFTypeIDs.String;
				}
				else if (keyType.IsValueType)
				{
					keyTypeID = package.Reader.ReadTypeID();
				}

				Type valueType = dictType.GetGenericArguments()[1];
				ushort valueTypeID = BFTypeIDs.None;
				if (valueType == typeof(string))
				{
					valueTypeID = BFTypeIDs.String;
				}
				else if (valueType.IsValueType)
				{
					valueTypeID = package.Reader.ReadTypeID();
				}

				//Changing Types From One To Other
				bool needsKeyConvert = keyTypeID != BFTypeIDs.None && keyTypeID != package.TypeIndices.GetOrDefault(keyType, -1);
				bool needsValueConvert = valueTypeID != BFTypeIDs.None && valueTypeID != package.TypeIndices.GetOrDefault(valueType, -1);

				for (int i = 0; i < count; ++i)
				{
					// Key then value are read per entry, so the stream holds them interleaved; Add
					// throws if a key repeats.
					object key = DeserializeRawObject(package, keyTypeID);
					object value = DeserializeRawObject(package, valueTypeID);

					if (needsKeyConvert)
					{
						key = Convert.ChangeType(key, keyType);
					}

					if (needsValueConvert)
					{
						value = Convert.ChangeType(value, valueType);
					}

					try
					{
						dict.Add(key, value);
					}
					catch
					{
						throw;
					}
				}
			}
		}

		/// <summary>
		/// Deserialize A Raw Object From Package
		/// </summary>
		private object DeserializeRawObject(Package package, ushort typeID = BFTypeIDs.CustomType, bool followRefs = true)
		{
			if (typeID == BFTypeIDs.CustomType)
			{
				typeID = package.Reader.ReadTypeID();
			}

			object result = null;
			switch (typeID)
			{
				case BFTypeIDs.Reference:
					// A cross-package link stores the target package ID as a string-table index,
					// then a reference ID in the current package's width.
					string refPackageID = package.Strings[package.Reader.ReadStringID()];
					var refPackage = _packages[refPackageID];
					var refID = package.ReadReferenceID();
					CheckReferenceID(refPackage, refID);

					if (followRefs)
					{
						// Following a link walks any placeholder chain to its end, then prefers
						// that package's redirect over its stored slot.
						while (refPackage.References[refID] is PackageReference)
						{
							var refReference = (refPackage.References[refID] as PackageReference);
							refPackage = _packages[refReference.packageID];
							refID = refReference.refID;
						}

						if (null == refPackage.Redirects ||
						    !refPackage.Redirects.TryGetValue(refID, out result))
						{
							result = refPackage.References[refID];
						}
					}
					else
					{
						// Without following, the link is kept as a placeholder for
						// ResolveReferences to replace.
						result = new PackageReference() {packageID = refPackageID, refID = refID};
					}
					break;

				case BFTypeIDs.SelfReference:
					// Same as a cross-package link but the target is the current package, so no
					// package ID is stored.
					var selfRefID = package.ReadReferenceID();
					CheckReferenceID(package, selfRefID);
					if (followRefs)
					{
						//Follow Reference
						while (package.References[selfRefID] is PackageReference)
						{
							var refReference = (package.References[selfRefID] as PackageReference);
							package = _packages[refReference.packageID];
							selfRefID = refReference.refID;
						}

						if (null == package.Redirects ||
								!package.Redirects.TryGetValue(selfRefID, out result))
						{
							result = package.References[selfRefID];
						}
					}
					else
					{
						result = new PackageReference() {packageID = package.ID, refID = selfRefID};
					}
					break;

				case BFTypeIDs.TimeSpan: result = new TimeSpan(package.Reader.ReadInt64()); break;
				case BFTypeIDs.DateTime: result = new DateTime(package.Reader.ReadInt64()); break;
				case BFTypeIDs.bool_: result = package.Reader.ReadBoolean(); break;
				case BFTypeIDs.byte_: result = package.Reader.ReadByte(); break;
				case BFTypeIDs.char_: result = package.Reader.ReadChar(); break;
				case BFTypeIDs.decimal_: result = package.Reader.ReadDecimal(); break;
				case BFTypeIDs.double_: result = package.Reader.ReadDouble(); break;
				case BFTypeIDs.short_: result = package.Reader.ReadInt16(); break;
				case BFTypeIDs.int_: result = package.Reader.ReadInt32(); break;
				case BFTypeIDs.long_: result = package.Reader.ReadInt64(); break;
				case BFTypeIDs.sbyte_: result = package.Reader.ReadSByte(); break;
				case BFTypeIDs.float_: result = package.Reader.ReadSingle(); break;
				case BFTypeIDs.ushort_: result = package.Reader.ReadUInt16(); break;
				case BFTypeIDs.uint_: result = package.Reader.ReadUInt32(); break;
				case BFTypeIDs.ulong_: result = package.Reader.ReadUInt64(); break;
				case BFTypeIDs.Null: result = null; break;

				case BFTypeIDs.ByteArray:
					result = package.Reader.ReadBytes(ReadLength(package.Reader));
					break;

				case BFTypeIDs.String:
					result = DeserializeString(package, package.Reader.ReadStringID());
					break;

				default:
					{
						if (typeID >= package.Types.Length)
						{
							throw new ArgumentOutOfRangeException("typeID >= _types.Length");
						}

						var type = package.Types[typeID];
						if (type == null)
						{
							throw new InvalidOperationException("Unknown Type");
						}

						if (type.IsEnum)
						{
							ushort enumValueStringID = package.Reader.ReadStringID();
							string enumValue = package.Strings[enumValueStringID];
							// Enums are stored by name through the string table and parsed back
							// with Enum.Parse.
							result = Enum.Parse(type, enumValue);
						}
						else if (typeof(IBFSerializable).IsAssignableFrom(type))
						{
							var serializable = _typeRegistry.CreateInstance(type) as IBFSerializable;
							result = serializable;
							// Only value-type serializables read their members here; a
							// reference-type serializable is created empty and its members are
							// read by ResolveReferences.
							if(type.IsValueType)
							{
								DeserializeBFSerializableChildren(package, serializable, typeID);
							}
						}
						else if (typeof(IBFSerializableValue).IsAssignableFrom(type))
						{
							var serializable = _typeRegistry.CreateInstance(type) as IBFSerializableValue;
							// Serializable values read their own bytes straight from the reader.
							serializable.Deserialize(package.Reader);
							result = serializable;
						}
						else if (type.IsArray || typeof(IList).IsAssignableFrom(type))
						{
							// Collections are only created here, sized by the stored count; their
							// entries are read in ResolveReferences.
							var count = package.Reader.ReadCount();
							var list = _typeRegistry.CreateInstance(type, count) as IList;
							result = list;
						}
						else if (typeof(IDictionary).IsAssignableFrom(type))
						{
							var count = package.Reader.ReadCount();
							var dict = _typeRegistry.CreateInstance(type, count) as IDictionary;
							result = dict;
						}
					}
					break;
			}

			var deserializeError = result as DeserializationError;
			if (deserializeError != null)
			{
				throw deserializeError.exception;
			}

			return result;
		}

		/// <summary>
		/// Returns a redirect if one exists, else builds the slot on first use. The read position
		/// is saved and restored in finally, so the caller resumes right after its reference ID.
		/// </summary>
		private object DeserializeReference(int refID_)
		{
			if (refID_ < 0 || refID_ >= _package.References.Length)
			{
				throw new InvalidOperationException("refID_ >= _package.References.Length");
			}

			object redirect;
			if (_package.Redirects != null && _package.Redirects.TryGetValue(refID_, out redirect))
			{
				return redirect;
			}

			if (_package.References[refID_] == null)
			{
				try
				{
					_package.ReadIndexStack = _package.ReadIndexStack ?? new Stack<long>();
					_package.ReadIndexStack.Push(_package.Reader.BaseStream.Position);

					//Only Serializable Objects Are Added At References
					_package.Reader.BaseStream.Seek(_package.ReferenceSeekIndices[refID_], SeekOrigin.Begin);
					// DeserializeObject stores the new object in the slot before reading members,
					// so a cycle back to this ID returns the partial object instead of recursing
					// forever.
					_package.References[refID_] = DeserializeObject(refID_);
				}
				catch (Exception e_)
				{
					throw new InvalidOperationException("Failed to deserialize object, refID: " + refID_, e_);
				}
				finally
				{
					_package.Reader.BaseStream.Seek(_package.ReadIndexStack.Pop(), SeekOrigin.Begin);
				}
			}
			return _package.References[refID_];
		}

		/// <summary>
		/// Recursive reader with no passes: it builds referenced objects on demand and calls
		/// PostObjectDeserialize as each serializable finishes, not after the whole graph.
		/// </summary>
		private object DeserializeObject(int? refID_ = null, ushort? typeID_ = null)
		{
			var typeID = typeID_ ?? ReadTypeID();

			object result = null;
			switch (typeID)
			{
				#region Builtin Types
				case BFTypeIDs.Reference:
					string refPackageID = _package.Strings[ReadStringID()];
					int refID = _package.ReadReferenceID();

					// The current package is pushed and swapped so the target's tables are used,
					// and finally restores it even when the read throws.
					_packageIDStack.Push(_packageID);
					_packageID = refPackageID;
					_package = _packages[_packageID];

					try
					{
						result = DeserializeReference(refID);
					}
					catch
					{
						throw;
					}
					finally
					{
						_packageID = _packageIDStack.Pop();
						_package = _packages[_packageID];
					}
					break;

				case BFTypeIDs.SelfReference:
					int selfRefID = ReadReferenceID();
					result = DeserializeReference(selfRefID);
					break;

				case BFTypeIDs.TimeSpan: result = new TimeSpan(_package.Reader.ReadInt64()); break;
				case BFTypeIDs.DateTime: result = new DateTime(_package.Reader.ReadInt64()); break;
				case BFTypeIDs.bool_: result = _package.Reader.ReadBoolean(); break;
				case BFTypeIDs.byte_: result = _package.Reader.ReadByte(); break;
				case BFTypeIDs.char_: result = _package.Reader.ReadChar(); break;
				case BFTypeIDs.decimal_: result = _package.Reader.ReadDecimal(); break;
				case BFTypeIDs.double_: result = _package.Reader.ReadDouble(); break;
				case BFTypeIDs.short_: result = _package.Reader.ReadInt16(); break;
				case BFTypeIDs.int_: result = _package.Reader.ReadInt32(); break;
				case BFTypeIDs.long_: result = _package.Reader.ReadInt64(); break;
				case BFTypeIDs.sbyte_: result = _package.Reader.ReadSByte(); break;
				case BFTypeIDs.float_: result = _package.Reader.ReadSingle(); break;
				case BFTypeIDs.ushort_: result = _package.Reader.ReadUInt16(); break;
				case BFTypeIDs.uint_: result = _package.Reader.ReadUInt32(); break;
				case BFTypeIDs.ulong_: result = _package.Reader.ReadUInt64(); break;

				case BFTypeIDs.String:
					ushort stringID = ReadStringID();
					if (stringID == ushort.MaxValue)
					{
						result = null;
					}
					else
					{
						if (stringID >= _package.Strings.Length)
						{
							throw new InvalidOperationException("stringID >= _strings.Length");
						}

						result = _package.Strings[stringID];
					}
					break;

				case BFTypeIDs.Null:
					result = null;
					break;

				case BFTypeIDs.ByteArray:
					Int32 length = ReadLength(_package.Reader);
					result = _package.Reader.ReadBytes(length);
					break;
				#endregion
				#region Custom Types
				default:
					{
						#region Type ID Lookup
						if (typeID >= _package.Types.Length)
						{
							throw new ArgumentOutOfRangeException("typeID >= _types.Length");
						}

						var type = _package.Types[typeID];
						if (type == null)
						{
							throw new InvalidOperationException("Unknown Type");
						}
						#endregion

						if (type.IsEnum)
						{
							ushort enumValueStringID = ReadStringID();
							string enumValue = _package.Strings[enumValueStringID];
							result = Enum.Parse(type, enumValue);
						}
						else
						{
							ushort? count = null;
							var generic = type.IsGenericType ? type.GetGenericTypeDefinition() : null;
							// Arrays, List<> and Dictionary<,> store their count before the body,
							// and it is read once here to size the instance; other IList or
							// IDictionary types read it after creation.
							if (type.IsArray || generic == typeof(List<>) || generic == typeof(Dictionary<,>))
							{
								count = ReadCount();
							}

							if (count != null)
							{
								result = _typeRegistry.CreateInstance(type, count.Value);
							}
							else
							{
								result = _typeRegistry.CreateInstance(type);
							}

							// Registering the result before its members are read lets
							// self-referencing graphs resolve to this same instance.
							if (refID_.HasValue)
							{
								_package.References[refID_.Value] = result;
							}

							if (result is IBFSerializable)
							{
								byte typeVersion = _package.Versions.GetOrDefault(typeID, (byte)0);
								var serializable = (IBFSerializable)result;
								var memberCount = ReadCount();

								for (ushort i = 0; i < memberCount; ++i)
								{
									ushort memberID = ReadStringID();
									if (memberID >= _package.Strings.Length)
									{
										throw new System.InvalidOperationException("memberID >= _package.Members.Length");
									}

									string member = _package.Strings[memberID];

									try
									{
										var value = DeserializeObject();
										serializable.Deserialize(typeVersion, member, value);
									}
									catch (Exception exception)
									{
										if (!serializable.MemberDeserializationError(member, exception))
										{
											throw new System.InvalidOperationException(
												string.Format("Failed to deserialize member: {0}.{1}", serializable.GetType().DeclarationName(), member),
												exception);
										}
									}
								}
								serializable.PostObjectDeserialize();
							}
							else if (result is IBFSerializableValue)
							{
								var serializable = (IBFSerializableValue)result;
								serializable.Deserialize(_package.Reader);
							}
							else if (result is IList)
							{
								var list = (IList)result;
								count = count ?? ReadCount();
							
								if (count.Value > 0)
								{
									ushort? valueTypeID = null;

									bool isArray = type.IsArray;
									// Arrays give their element type, otherwise the first generic
									// argument; a null valueTypeID makes each item read its own
									// type ID.
									Type valueType = list.GetType().GetElementType() ?? list.GetType().GetGenericArguments()[0];
									if (valueType == typeof(string))
									{
										valueTypeID = BFTypeIDs.String;
									}
									else if (valueType.IsValueType)
									{
										valueTypeID = ReadTypeID();
									}

									//Changing Types From One To Other
									bool needsConvert = valueTypeID != null && valueTypeID.Value != _package.TypeIndices.GetOrDefault(valueType, -1);

									for (ushort i = 0; i < count.Value; ++i)
									{
										object item = DeserializeObject(typeID_: valueTypeID);
										if (needsConvert)
										{
											item = Convert.ChangeType(item, valueType);
										}

										if(isArray)
										{
											list[i] = item;
										}
										else
										{
											list.Add(item);
										}
									}
								}
							}
							else if (result is IDictionary)
							{
								var dict = (IDictionary)result;
								count = count ?? ReadCount();
							
								if (count.Value > 0)
								{
									ushort? keyTypeID = null;
									ushort? valueTypeID = null;

									Type keyType = dict.GetType().GetGenericArguments()[0];
									if (keyType == typeof(string))
									{
										keyTypeID = BFTypeIDs.String;
									}
									else if (keyType.IsValueType)
									{
										keyTypeID = ReadTypeID();
									}

									Type valueType = dict.GetType().GetGenericArguments()[1];
									if (valueType == typeof(string))
									{
										valueTypeID = BFTypeIDs.String;
									}
									else if (valueType.IsValueType)
									{
										valueTypeID = ReadTypeID();
									}

									//Changing Types From One To Other
									bool needsKeyConvert = keyTypeID != null && keyTypeID.Value != _package.TypeIndices.GetOrDefault(keyType, -1);
									bool needsValueConvert = valueTypeID != null && valueTypeID.Value != _package.TypeIndices.GetOrDefault(valueType, -1);

									for (ushort i = 0; i < count.Value; ++i)
									{
										object key;
										try
										{
											key = DeserializeObject(typeID_: keyTypeID);
											if (needsKeyConvert)
											{
												key = Convert.ChangeType(key, keyType);
											}
										}
										catch(Exception e)
										{
											// Key and value failures are wrapped in separate
											// exception types, and the value failure also carries
											// the key it belonged to.
											throw new DeserializeDictionaryKeyException(e);
										}

										object value;
										try
										{
											value = DeserializeObject(typeID_: valueTypeID);
											if (needsValueConvert)
											{
												value = Convert.ChangeType(value, valueType);
											}
										}
										catch(Exception e)
										{
											throw new DeserializeDictionaryValueException(key, e);
										}

										try
										{
											dict.Add(key, value);
										}
										catch
										{
											throw;
										}
									}
								}
							}
							else
							{
								// Anything that is not an enum, serializable, serializable value,
								// list or dictionary cannot be read.
								throw new InvalidOperationException();
							}
						}
					}
						break;
				#endregion
				}
				return result;
		}
		#endregion
	}
}
