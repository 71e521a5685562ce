/*
 * Stores typed values in Unity PlayerPrefs through a lazily created IPrefs singleton. The static
 * methods forward to that instance, whose explicit interface methods choose a storage form from
 * the type argument: float, int and string map directly to PlayerPrefs, bool is kept as an int,
 * enums as their name, and other types as a serialized Base64 string. Reads and writes catch any
 * exception, log it and fall back. Edit builds a read-modify-write step on top of Get and Set.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using EVVONEX.Core.BFScript;

namespace EVVONEX.Core
{
	public static class PrefsExtensions
	{
		/// <summary>
		/// Reads the stored value (or default_), lets edit_ change a copy by ref, and writes back
		/// only if EqualityComparer sees a difference. For example, with 3 stored and a delegate
		/// that adds 1, 4 differs from 3, so Set runs and the method returns true.
		/// </summary>
		public static bool Edit<T> (this IPrefs prefs_, string key_, EditPrefDelegate<T> edit_, T default_ = default(T))
		{
			T oldValue = prefs_.Get (key_, default_);
			T newValue = oldValue;
			edit_ (ref newValue);
			if (!EqualityComparer<T>.Default.Equals (newValue, oldValue)) {
				prefs_.Set (key_, newValue);
				return true;
			}
			return false;
		}
	}

	/// <summary>
	/// This class is a wrapper around <see cref="PlayerPrefs"/>. It allows you to store values
	/// instead of simply letting you store strings.
	/// </summary>
	public class BFPlayerPrefs : IPrefs
	{	
		/// <summary>
		/// Created on the first read of Instance and reused after that.
		/// </summary>
		private static IPrefs _instance_ = null;
		private BFPlayerPrefs ()
		{
		}

		/// <summary>
		/// Gets the instance.
		/// </summary>
		/// <value>The instance.</value>
		public static IPrefs Instance {
			get {
				if (_instance_ == null) {
					_instance_ = new BFPlayerPrefs ();
				}
				return _instance_;
			}
		}

		/// <summary>
		/// Gets the value.
		/// </summary>
		/// <returns>The value.</returns>
		/// <param name="name_">Name.</param>
		/// <param name="default_">Default.</param>
		public static T Get<T> (string name_, T default_ = default(T))
		{
			return Instance.Get (name_, default_);
		}

		/// <summary>
		/// Sets the value.
		/// </summary>
		/// <param name="name_">Name.</param>
		/// <param name="value_">Value.</param>
		public static void Set<T> (string name_, T value_)
		{
			Instance.Set (name_, value_);
		}

		/// <summary>
		/// Has the specified name_.
		/// </summary>
		/// <param name="name_">Name.</param>
		public static bool Has (string name_)
		{
			return Instance.Has (name_);
		}

		/// <summary>
		/// Delete the specified name_.
		/// </summary>
		/// <param name="name_">Name.</param>
		public static void Delete (string name_)
		{
			Instance.Delete (name_);
		}

		/// <summary>
		/// Deletes all.
		/// </summary>
		public static void DeleteAll ()
		{
			Instance.DeleteAll ();
		}

		/// <summary>
		/// Explicit interface methods are reached through Instance or the static wrappers, not
		/// through a BFPlayerPrefs reference.
		/// </summary>
		T IPrefs.Get<T>(string name_, T default_)
		{
			try {
				Type type = typeof(T);
				if (type == typeof(float)) {
					return PlayerPrefs.GetFloat (name_, default_.CastToType<float> ()).CastToType<T> ();
				} else if (type == typeof(int)) {
					return PlayerPrefs.GetInt (name_, default_.CastToType<int> ()).CastToType<T> ();
				} else if (type == typeof(string)) {
					return PlayerPrefs.GetString (name_, default_.CastToType<string> ()).CastToType<T> ();
				} else if (type == typeof(bool)) {
					// A bool is stored as an int, and any nonzero value reads back as true.
					return (PlayerPrefs.GetInt (name_, default_.CastToType<int> ()) != 0).CastToType<T> ();
				} else if (type.IsEnum) {
					// A missing key yields an empty string here, so the method returns default_
					// instead of parsing.
					string enumString = PlayerPrefs.GetString (name_);
					if (enumString.IsNullOrEmpty ()) {
						return default_;
					}
					// Enum.Parse throws on a name that is not in the enum, and the catch below
					// then returns default_.
					return (T) Enum.Parse (type, enumString);
				} else {
					string base64EncodedObjectData = PlayerPrefs.GetString (name_);
					// An empty or missing string falls through to the final return default_.
					if (!base64EncodedObjectData.IsNullOrEmpty ()) {
						return EVVONEX.Core.Serialization.BFDeserializer.Base64DecodeAndDeserialize<T> (global::SerializableTypes.Instance, base64EncodedObjectData);
					}
				}
			} catch (Exception ex) {
				Debug.LogError ("BFPlayerPrefs.Get({0}) ERROR:\n{1}".Fmt (name_, ex.GetMessages()));
			}
			return default_;
		}

		void IPrefs.Set<T>(string name_, T value_)
		{
			try {
				Type type = typeof(T);
				if (type == typeof(float)) {
					PlayerPrefs.SetFloat (name_, value_.CastToType<float> ());
				} else if (type == typeof(int)) {
					PlayerPrefs.SetInt (name_, value_.CastToType<int> ());
				} else if (type == typeof(string)) {
					PlayerPrefs.SetString (name_, value_.CastToType<string> ());
				} else if (type == typeof(bool)) {
					// Writes 1 or 0 so that Get's nonzero test restores the bool.
					PlayerPrefs.SetInt (name_, value_.CastToType<bool> () ? 1 : 0);
				} else if (type.IsEnum) {
					// The enum name is stored, which is the form Get passes to Enum.Parse.
					PlayerPrefs.SetString (name_, value_.ToString ());
				} else {
					PlayerPrefs.SetString (name_, EVVONEX.Core.Serialization.BFSerializer.SerializeAndBase64Encode (global::SerializableTypes.Instance, value_));
				}
			} catch (Exception ex) {
				Debug.LogError ("BFPlayerPrefs.Set({0}) ERROR:\n{1}".Fmt (name_, ex.GetMessages()));
				// Returning here skips Save, so a failed write never flushes prefs.
				return;
			}
			PlayerPrefs.Save ();
		}

		bool IPrefs.Has(string name_)
		{
			return PlayerPrefs.HasKey (name_);
		}

		void IPrefs.Delete(string name_)
		{
			// Delete and DeleteAll save at once, as Set does.
			PlayerPrefs.DeleteKey (name_);
			PlayerPrefs.Save ();
		}
		void IPrefs.DeleteAll()
		{
			PlayerPrefs.DeleteAll ();	
			PlayerPrefs.Save ();	
		}

	}
}
