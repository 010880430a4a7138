namespace Catastrophe
{
	/// <summary>An accomplishment block of the UI populator.</summary>
	public interface IAccomplishmentUI : IWidgetUI
	{
	}
}
