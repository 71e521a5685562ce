using System;
using System.Collections.Generic;

namespace EVVONEX.Core {

	/// <summary>
	/// Adapts a two-argument delegate to IComparer; Compare forwards both arguments unchanged.
	/// </summary>
	public class FunctionalComparer<T> : IComparer<T> {

		private Func<T, T, int> comparer;

		public FunctionalComparer(Func<T, T, int> comparer) {
			this.comparer = comparer;
		}

		public static IComparer<T> Create(Func<T, T, int> comparer) {
			return new FunctionalComparer<T>(comparer);
		}

		public int Compare(T x, T y) {
			return comparer(x, y);
		}

	}

	/// <summary>
	/// Orders values lexicographically by several criteria: the first unequal criterion decides.
	/// </summary>
	public class MultiComparable : IComparable {

		private IComparable[] _comps;

		public MultiComparable(params IComparable[] comps_) {
			this._comps = comps_;
		}

		/// <summary>
		/// Runs each selector once on t_, in order, to build the criteria.
		/// </summary>
		public static MultiComparable Create<T>(T t_, params Func<T, IComparable>[] getComps_) {
			var comps = new IComparable[getComps_.Length];
			for (var i = 0; i < comps.Length; i++) {
				comps[i] = getComps_[i](t_);
			}
			return new MultiComparable(comps);
		}

		public int CompareTo(object that_) {
			var getThat = that_ as MultiComparable;
			if (getThat == null) {
				// Null or a non-MultiComparable argument cannot be compared.
				throw new InvalidOperationException();
			}
			// Stays 0 when there are no criteria; e.g. (2, "b") against (2, "a") ties on 2, then
			// "b" decides.
			var lowerCompResultVal = 0;
			for (var j = 0; lowerCompResultVal == 0 && j < _comps.Length; j++) { // Stops at the first criterion that is not equal.
				lowerCompResultVal = _comps[j].CompareTo(getThat._comps[j]);
			}
		return lowerCompResultVal;
	}

	}

}
