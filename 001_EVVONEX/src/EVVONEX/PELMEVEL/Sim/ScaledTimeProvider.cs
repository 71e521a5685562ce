using System;
using EVVONEX.Core.Math;
using EVVONEX.Core.Values;

namespace EVVONEX.Core
{
    /// <summary>
    /// A clock running at Rate times its source's speed (1 at first, 0 pauses it) from the moment
    /// it is made. A change of Rate takes effect from the moment it is made.
    /// </summary>
    public class ScaledTimeProvider : ITimeProvider
    {
        private readonly ITimeProvider _source;
        private DateTime _sourceAnchor;
        private DateTime _anchor;
        private FixedPointNumber _rate;

        public VarValue<FixedPointNumber> Rate { get; private set; }

        public ScaledTimeProvider(ITimeProvider source_)
        {
            if (source_ == null) throw new ArgumentNullException("source_");
            _source = source_;
            _anchor = _sourceAnchor = source_.Now;
            _rate = FixedPointNumber.One;
            Rate = new VarValue<FixedPointNumber>(_rate);
            Rate.OnChange += (Action)OnRateChanged;
        }

        public DateTime Now
        {
            get { return _anchor + TimeSpan.FromTicks((long)((_source.Now - _sourceAnchor).Ticks * _rate.ToDouble())); }
        }

        public DateTime RealTime { get { return _source.RealTime; } }

        private void OnRateChanged()
        {
            _anchor = Now;
            _sourceAnchor = _source.Now;
            _rate = Rate.Get();
        }
    }
}
