namespace Catastrophe
{
	/// <summary>An upgrade block of the UI populator.</summary>
	public interface IUpgradeUI : IWidgetUI
	{
	}
}
