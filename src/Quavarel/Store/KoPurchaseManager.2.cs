namespace Quavarel.Store
{
    /// <summary>
    /// The purchase manager as named with the game's manager type (e.g. <c>KoPurchaseManager&lt;CatPurchaseManager&gt;</c>).
    /// </summary>
    public abstract class KoPurchaseManager<DerivedType> : KoPurchaseManager where DerivedType : KoPurchaseManager
    {
        /// <summary>The name of a purchase result.</summary>
        public static string ResultToString(KoPurchaseResult.Result result)
        {
            return result.ToString();
        }
    }
}
