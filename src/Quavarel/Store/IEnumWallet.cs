namespace Quavarel.Store
{
    /// <summary>
    /// The player's wallet, seen by the store: an amount for each currency, named by the currency enum's names
    /// (the keys of <see cref="Cost.Currencies"/>).
    /// </summary>
    public interface IEnumWallet
    {
        /// <summary>The amount of the named currency the player owns.</summary>
        double GetAmount(string currency);

        /// <summary>Takes the amount from the wallet. Returns false (and takes nothing) if the wallet holds less.</summary>
        bool Subtract(string currency, double amount);
    }
}
