using System.Collections.Generic;

namespace Quavarel.Store
{
    /// <summary>
    /// The price of a <see cref="KoPurchaseItem"/>: amounts of in-game currencies, or a real-money product (<see cref="iapID"/>).
    /// </summary>
    public class Cost
    {
        #region Fields
        /// <summary>Master ID of the in-app purchase that pays for the item, if it costs real money.</summary>
        public string iapID;

        /// <summary>Currency name to amount.</summary>
        public Dictionary<string, double> Currencies = new Dictionary<string, double>();
        #endregion

        #region Special
        public Cost()
        {
        }

        public Cost(Cost other)
        {
            if (other != null)
            {
                iapID = other.iapID;
                if (other.Currencies != null)
                    Currencies = new Dictionary<string, double>(other.Currencies);
            }
        }
        #endregion

        #region Properties
        /// <summary>The amount of a currency; 0 for a currency the cost does not name.</summary>
        public double this[string currency]
        {
            get
            {
                double amount = 0;
                if (Currencies != null && currency != null)
                    Currencies.TryGetValue(currency, out amount);
                return amount;
            }
            set
            {
                if (Currencies == null)
                    Currencies = new Dictionary<string, double>();
                Currencies[currency] = value;
            }
        }
        #endregion

        #region Methods
        /// <summary>True if the cost asks for no real money and no currency.</summary>
        public bool IsFree()
        {
            if (!string.IsNullOrEmpty(iapID))
                return false;

            if (Currencies != null)
            {
                foreach (KeyValuePair<string, double> pair in Currencies)
                {
                    if (pair.Value > 0)
                        return false;
                }
            }

            return true;
        }

        /// <summary>The cost with every currency amount multiplied by <paramref name="scalar"/>.</summary>
        public static Cost operator *(Cost cost, double scalar)
        {
            Cost result = new Cost(cost);
            foreach (KeyValuePair<string, double> pair in new Dictionary<string, double>(result.Currencies))
            {
                result.Currencies[pair.Key] = pair.Value * scalar;
            }
            return result;
        }
        #endregion
    }
}
