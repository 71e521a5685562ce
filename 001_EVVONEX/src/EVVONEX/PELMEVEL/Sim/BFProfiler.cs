/*
 * Accumulates elapsed time per name in the shared Totals table: UseSample starts a Stopwatch
 * inside a new Sample, and disposing the Sample adds that elapsed time to the name's total.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace EVVONEX.Core
{
    /// <summary>
    /// Adds up the time spent in named samples: using (BFProfiler.UseSample("x")) { ... }.
    /// </summary>
    public static class BFProfiler
    {
        public static readonly Dictionary<string, TimeSpan> Totals = new Dictionary<string, TimeSpan>();

        public static IDisposable UseSample(string name_)
        {
            return new Sample(name_);
        }

        class Sample : IDisposable
        {
            readonly string _name;
            readonly Stopwatch _watch = Stopwatch.StartNew();

            public Sample(string name_) { _name = name_; }

            public void Dispose()
            {
                // The lock keeps concurrent disposals from losing updates; disposing the same
                // sample twice adds its time again.
                lock (Totals) Totals[_name] = Totals.GetOrDefault(_name) + _watch.Elapsed;
            }
        }
    }
}
