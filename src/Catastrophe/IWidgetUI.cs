namespace Catastrophe
{
	/// <summary>A widget that lives in a container of the UI populator and can take itself out of it.</summary>
	public interface IWidgetUI
	{
		void SetWidgetContainer(IWidgetContainerUI widgetContainer);
		void RemoveFromContainer();
	}
}
