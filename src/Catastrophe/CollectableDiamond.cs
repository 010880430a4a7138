namespace Catastrophe
{
    /// <summary>
    /// A hard-currency pickup (see <see cref="CollectableCoin"/>).
    /// </summary>
    public class CollectableDiamond : CollectableCoin
    {
        protected override CurrencyType Currency { get { return CurrencyType.Hard; } }
    }
}
