namespace Catastrophe
{
	/// <summary>A container of widgets (a panel of the UI populator or a plain list).</summary>
	public interface IWidgetContainerUI
	{
		void Remove(IWidgetUI widgetToRemove);
		void RemoveAll();
	}
}
