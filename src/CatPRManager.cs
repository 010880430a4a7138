using System.Collections.Generic;
using Catastrophe;
using Quavarel;
using Quavarel.Managers;

/// <summary>
/// The game's compensations and redeem codes: read from StaticData/Compensations and StaticData/RedeemCodes
/// (which the server's title data can overlay), timed by the shop's time windows and awarded by the reward manager.
/// </summary>
public class CatPRManager : KoPRManager, ILoadable, ISavableSystem
{
    public const string COMPENSATION_ASSET_PATH = "StaticData/Compensations";
    public const string REDEEM_CODE_ASSET_PATH = "StaticData/RedeemCodes";

    public override string UUID
    {
        get { return PlayerInfo.UUID; }
    }

    public override IAwarder Awarder
    {
        get { return CatRewardManager.Get; }
    }

    protected override void Initialize()
    {
        compensations = KoAssetLoader.LoadJSONList<KoCompensationData>(COMPENSATION_ASSET_PATH) ?? new List<KoCompensationData>();

        redeemCodes = new Dictionary<uint, KoRedeemCodeData>();
        List<KoRedeemCodeData> codes = KoAssetLoader.LoadJSONList<KoRedeemCodeData>(REDEEM_CODE_ASSET_PATH);
        for (int i = 0; codes != null && i < codes.Count; ++i)
        {
            redeemCodes[Hash.StringToUInt(FormatCode(codes[i].id))] = codes[i];
        }
    }

    protected override KoTimeWindow GetTimeWindow(string windowID)
    {
        return CatPurchaseManager.Exists ? CatPurchaseManager.Get.GetTimeWindow(windowID) : null;
    }
}
