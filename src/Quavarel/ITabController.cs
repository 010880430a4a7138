namespace Quavarel
{
    /// <summary>
    /// Owner of a row of <see cref="TabEntry"/> tabs; a tab tells it when it is clicked.
    /// </summary>
    public interface ITabController
    {
        void SetActiveTab(TabEntry tabEntry);
    }
}
