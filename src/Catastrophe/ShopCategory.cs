namespace Catastrophe
{
    /// <summary>
    /// The shop's categories (a shop item's and a shop row's "category" in the static data).
    /// </summary>
    public enum ShopCategory
    {
        NotSet,
        Soft,
        Hard,
        CatBoxes,
        Merchant,
        PermanentBuffs,
        StarterPacks,
        PrestigeBuffs,
        PrestigeCats,
        MediaCats,
        LTO,
        Offer,
        Rainbow,
        ShopNoCategory,
        EventGeneral,
    }
}
