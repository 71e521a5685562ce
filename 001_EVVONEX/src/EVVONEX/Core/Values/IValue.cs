using System;

using EVVONEX.Core.Weak;

namespace EVVONEX.Core.Values
{
	/// <summary>
	/// An object whose changes are announced through OnChange; a dependency chains another
	/// bindable's OnChange into this one's.
	/// </summary>
	public interface IBindable {
		WeakEvent OnChange { get; set; }
		void AddDependency(IBindable value_);
		void RemoveDependency(IBindable value_);
	}

	public interface IBindable<T> : IBindable, IGettable<T> {
	}

	public interface ISettable {
		void Set(object value_);
	}

	public interface IScopedValue {
		string Scope { get; set; }
	}

	public interface IValue : IGettable, ISettable, IBindable, IScopedValue {
	}

	public interface IValue<T> : IValue, IGettable<T> {
		void Set(T value_);
	}

	/// <summary>
	/// A value saved as a payload; GetPayload returns false when nothing is to be written.
	/// </summary>
	public interface ISerializableValue {
		Func<bool> SkipIf { get; set; }
		bool GetPayload(out object payload_, bool withMeta_);
		void SetPayload(object payload_);
	}

	public interface IBindableValue : IValue, ISerializableValue {
	}

	public interface IBindableValue<T> : IBindableValue, IValue<T>, IBindable<T> {
	}
}
