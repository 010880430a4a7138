namespace Catastrophe
{
    /// <summary>
    /// An event-currency pickup (see <see cref="CollectableCoin"/>).
    /// </summary>
    public class CollectablePumpkin : CollectableCoin
    {
        protected override CurrencyType Currency { get { return CurrencyType.Event; } }
    }
}
