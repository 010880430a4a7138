using System.Collections.Generic;

namespace Quavarel.Store
{
    /// <summary>
    /// Players whose store currency is one of <see cref="currencyCodes"/> buy the products under the group's IDs.
    /// </summary>
    public class KoIAPDiscountGroup
    {
        public string id;
        public List<HashedString> currencyCodes = new List<HashedString>();
    }
}
