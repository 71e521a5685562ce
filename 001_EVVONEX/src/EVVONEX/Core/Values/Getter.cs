using System;
using EVVONEX.Core.Weak;

namespace EVVONEX.Core.Values
{
    /// <summary>
    /// A generic interface for objects that produce values of some type
    /// </summary>
    [System.ComponentModel.TypeConverter(typeof(EVVONEX.Core.Converters.GettableConverter))]
    public interface IGettable
    {
        /// <summary>
        /// Retrieve a value without any side-effects
        /// </summary>
        /// <returns>The value</returns>
        object Get();
    }

    /// <summary>
    /// A <see cref="Nullable{T}"/>-typed interface for objects that produce values of type <typeparamref name="T "/>
    /// </summary>
    /// <typeparam name="T">The primitive, struct type reached when unpacking</typeparam>
    public interface IGettable<T> : IGettable
    {
        /// <summary>
        /// Retrieve a value without any side-effects. 
        /// 
        /// If the object isn't value-typed, value-typed throwaway 
        /// objects should be cached so as to not generate garbage.
        /// </summary>
        /// <returns>The value</returns>
        new T Get();
    }

    /// <summary>
    /// An <see cref="IGettable"/> implementation that merely invokes an abstract <see cref="Func{Object}"/>
    /// </summary>
    public class Getter : IGettable
    {
        /// <summary>
        /// Not null-checked; a null delegate fails only when Get is called.
        /// </summary>
        private Func<object> _get = null;

        /// <summary>
        /// A scope, for scoped values
        /// </summary>
        public virtual string Scope { get; set; } = null;

        /// <summary>
        /// Creates a new <see cref="Getter"/>
        /// </summary>
        /// <param name="get_">An abstract <see cref="Func{Object}"/></param>
        public Getter(Func<object> get_)
        {
            _get = get_;
        }

        /// <see cref="IGettable.Get"/>
        public object Get()
        {
            // Runs the delegate on every call; nothing is cached.
            return _get();
        }

        public override string ToString()
        {
            // Prints the produced value, so ToString runs the delegate.
            return BFScript.LiteralExpression.Print(Get());
        }
    }

    /// <summary>
    /// A <see cref="Nullable{T}"/>-typed <see cref="IGettable{T}"/> implementation that merely invokes an abstract <see cref="Func{T}"/>
    /// </summary>
    /// <typeparam name="T">The primitive, struct type reached when unpacking</typeparam>
    public partial class Getter<T> : IGettable<T>
    {
        private Func<T> _get = null;

        /// <summary>
        /// A scope, for scoped values
        /// </summary>
        public virtual string Scope { get; set; } = null;

        /// <summary>
        /// Creates a new <see cref="Getter"/>
        /// </summary>
        /// <param name="get_">An abstract <see cref="Func{T}"/></param>
        public Getter(Func<T> get_)
        {
            _get = get_;
        }

        /// <see cref="IGettable.Get"/>
        object IGettable.Get()
        {
            return Get();
        }
    }
}
