namespace Catastrophe
{
	/// <summary>A research block of the UI populator.</summary>
	public interface IResearchUI
	{
	}
}
