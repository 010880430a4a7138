namespace Quavarel.UI
{
    /// <summary>
    /// A spawned UI entity (panel, popup, tab) managed by an <see cref="IUIManager"/>.
    /// </summary>
    public interface IUIEntity
    {
        IUIPrototype Prototype { get; set; }

        void OnInitialize(UIHandle handle, IUIManager manager, object[] args);

        void OnTerminate();
    }
}
