using System;
using System.Collections.Generic;
using EVVONEX.Core.Weak;

namespace EVVONEX.Core.Values
{
    /// <summary>
    /// A holder for bindings between two <see cref="IBindable"/> objects
    /// </summary>
    public class Binding
    {
        #region Statics
        /// <summary>
        /// Two lists alternate so that bindings marked dirty while Apply runs callbacks go into the
        /// other list and wait for the next Apply, instead of growing the list being iterated.
        /// </summary>
        private static List<Binding> _toApplyA_ = new List<Binding>();
        private static List<Binding> _toApplyB_ = new List<Binding>();
        private static List<Binding> _toApply_ = _toApplyA_;
        #endregion // Statics members

        #region Static methods
        /// <summary>
        /// Apply all deferred changes
        /// </summary>
        public static void Apply()
        {
            List<Binding> toApply = _toApply_;
            // Swap before iterating; MarkDirty now appends to the other list.
            _toApply_ = _toApply_ == _toApplyA_ ? _toApplyB_ : _toApplyA_;
            for (int cnt = 0; cnt < toApply.Count; ++cnt)
            {
                Binding binding = toApply[cnt];
                // A binding whose target died or was unbound after being queued is skipped, though
                // it stays dirty.
                if(binding.IsBound)
                {
                    binding.OnChange();
                }
            }
            // Cleared only after the loop, so this list is empty again before it next becomes the
            // active one.
            toApply.Clear();
        }
        #endregion // Static methods

        #region Fields
        private bool _defer = false;
        private EVVONEX.Core.Weak.WeakReference<IBindable> _bindable = null;
        private System.Action _onChange = null;
        private bool _dirty = false;
        #endregion // Fields

        #region Constructor
        /// <summary>
        /// Creates a new binder
        /// </summary>
        /// <param name="bindable_">The bindable target to recieve change notifications from</param>
        /// <param name="onChange_">A callback to be called whenever the bindable changed</param>
        /// <param name="immediate_">Whether to call <paramref name="onChange_"/> immediately after this <see cref="Binding"/> has been constructed</param>
        /// <param name="defer_">Whether changes are to be deferred till <see cref="Apply"/> is called</param>
        public Binding(IBindable bindable_, System.Action onChange_, bool immediate_ = true, bool defer_ = false)
        {
            if (bindable_ == null)
            {
                throw new System.ArgumentNullException(nameof(bindable_));
            }
            if (onChange_ == null)
            {
                throw new System.ArgumentNullException(nameof(onChange_));
            }
            // Held weakly so a binding does not keep its target alive.
            _bindable = EVVONEX.Core.Weak.WeakReference<IBindable>.Create(bindable_);
            _onChange = onChange_;
            // The immediate call runs before subscribing, so it never goes through the deferred
            // queue.
            if(immediate_)
            {
                OnChange();
            }
            _defer = defer_;
            // With deferral, a change only queues this binding; the callback runs on the next
            // Apply, at most once however many changes came in.
            if (_bindable != null)
            {
                _bindable.Target.OnChange += _defer ? (System.Action) MarkDirty : OnChange;
            }
        }
        #endregion // Constructor members

        #region Properties
        /// <summary>
        /// Check whether this <see cref="Binding"/> is still bound to a living <see cref="IBindable"/> instance and <see cref="WeakEvent"/>
        /// </summary>
        public bool IsBound
        {
            get
            {
                // Also false once the target's event is null, which counts as unbound.
                return _bindable != null && _bindable.IsAlive && _bindable.Target != null && _bindable.Target.OnChange != null;
            }
        }
        #endregion // Properties

        #region Methods
        /// <summary>
        /// Immediately unbind this <see cref="Binding"/>
        /// </summary>
        public void Unbind()
        {
            if(IsBound)
            {
                // Must remove the same handler chosen at construction, picked by the same _defer
                // flag.
                _bindable.Target.OnChange -= _defer ? (System.Action) MarkDirty : OnChange;
            }
            _bindable = null;
            _onChange = null;
        }
        private void MarkDirty()
        {
            // The dirty flag stops a binding from being queued twice between applies.
            if(!_dirty)
            {
                _dirty = true;
                _toApply_.Add(this);
            }
        }
        private void OnChange()
        {
            // Cleared before the callback, so a change raised inside it can queue this binding
            // again.
            _dirty = false;
            try
            {
                _onChange();
            }
            catch (System.Exception)
            {
                // A throwing callback unbinds the binding for good; the exception is swallowed.
                Unbind();
            }
        }
        #endregion // Methods
    }
}
