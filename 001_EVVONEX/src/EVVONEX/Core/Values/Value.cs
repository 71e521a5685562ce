namespace EVVONEX.Core.Values
{
	public static class Value
	{
		/// <summary>
		/// A settable, bindable holder of value_, e.g. for a fixed bound.
		/// </summary>
		public static VarValue<T> Create<T>(T value_, string scope_=null) where T:struct {
			return new VarValue<T>(value_, scope_);
		}
	}
}
