namespace Catastrophe.DataTables
{
    /// <summary>
    /// The items a shop item's reward can name; a reward whose item is the event currency is shown as such.
    /// </summary>
    public enum RewardItem
    {
        Event
    }
}
