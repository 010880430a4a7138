namespace Catastrophe
{
	/// <summary>An entry that knows its index in the list that holds it.</summary>
	public interface IListIndex
	{
		int ListIndex { get; set; }
	}
}
