namespace Catastrophe
{
	/// <summary>A panel that a cat entry hands its cat to when it is picked.</summary>
	public interface ICatSelect
	{
		void SetCat(ICatEntry cat);
	}
}
