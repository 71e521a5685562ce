using System;
using EVVONEX.Core.Weak;

namespace EVVONEX.Core.Values
{
    /// <summary>
    /// A <see cref="IBindable"/> <see cref="IGettable"/> that is also notified of changes made to other <see cref="IBindable"/>s
    /// </summary>
    public class BindableGetter<T> : Getter<T>, IBindable<T>
        where T : struct
    {
        /// <summary>
        /// Creates a new <see cref="BindableGetter{T}"/>
        /// </summary>
        /// <param name="get_">An abstract <see cref="Func{T}"/></param>
        public BindableGetter(Func<T> get_)
            : base(get_)
        {
            // Each getter owns its own event, which dependents subscribe to.
            OnChange = new WeakEvent();
        }

        /// <see cref="IBindable.OnChange"/>
        public WeakEvent OnChange { get; set; }

        /// <summary>
        /// Add an <see cref="IBindable"/> dependency of this <see cref="BindableGetter{T}"/>
        /// </summary>
        /// <param name="value_">A dependency</param>
        public void AddDependency(IBindable value_)
        {
            // Chains this getter's event into the dependency's, so its changes reach this getter's
            // subscribers. The argument is not null-checked.
            value_.OnChange += OnChange;
        }

        /// <summary>
        /// Remove an <see cref="IBindable"/> dependency of this <see cref="BindableGetter{T}"/>
        /// </summary>
        /// <param name="value_">A dependency</param>
        public void RemoveDependency(IBindable value_)
        {
            // Must be given the same dependency that was added, or nothing is removed.
            value_.OnChange -= OnChange;
        }
    }

    /// <summary>
    /// A <see cref="IBindable"/> <see cref="IGettable"/> that is also notified of changes made to other <see cref="IBindable"/>s
    /// </summary>
	public class BindableGetter : Getter, IBindable
    {
        /// <summary>
        /// Creates a new <see cref="BindableGetter"/>
        /// </summary>
        /// <param name="get_">A Func that retrieves the value-to-be-wrapped</param>
        public BindableGetter(Func<object> get_)
            : base(get_)
        {
            // Each getter owns its own event, which dependents subscribe to.
            OnChange = new WeakEvent();
        }

        /// <see cref="IBindable.OnChange"/>
        public WeakEvent OnChange { get; set; }

        /// <summary>
        /// Add an <see cref="IBindable"/> dependency of this <see cref="BindableGetter"/>
        /// </summary>
        /// <param name="value_">A dependency</param>
        public void AddDependency(IBindable value_)
        {
            // Chains this getter's event into the dependency's, so its changes reach this getter's
            // subscribers. The argument is not null-checked.
            value_.OnChange += OnChange;
        }

        /// <summary>
        /// Remove an <see cref="IBindable"/> dependency of this <see cref="BindableGetter"/>
        /// </summary>
        /// <param name="value_">A dependency</param>
        public void RemoveDependency(IBindable value_)
        {
            value_.OnChange -= OnChange;
        }
    }
}
