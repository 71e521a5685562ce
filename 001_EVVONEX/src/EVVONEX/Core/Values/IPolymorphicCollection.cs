namespace EVVONEX.Core.Values
{
	/// <summary>
	/// A collection that scripts edit with elements of any type, each mapped by the collection.
	/// </summary>
	public interface IPolymorphicCollection {
		void Add(object element_);
		void Clear();
		bool Remove(object element_);
		bool Contains(object element_);
	}
}
