using System.Collections;
using System.Collections.Generic;
using Catastrophe;
using Quavarel;
using Quavarel.Dashboard;
using Quavarel.Managers;
using Quavarel.PlayFab;
using Quavarel.Utils;

/// <summary>
/// The game's compensations and redeem codes: read from StaticData/Compensations and StaticData/RedeemCodes
/// (which the server's title data can overlay), timed by the shop's time windows and awarded by the reward manager.
/// The compensations the dashboard granted the player are downloaded from the server after the login, and claimed
/// there as they are given.
/// </summary>
[AutoImport(typeof(KoSerializationManager))]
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

    /// <summary>After the server's manager (1): its login, and its title data that overlays the tables.</summary>
    public override int LoadPrority
    {
        get { return 2; }
    }

    public override IEnumerator BeginLoad()
    {
        Initialize();

        KoPlayFabClient client = KoPlayFabManager.Exists ? CatPlayFabManager.Get.ClientAPI : null;
        if (client != null && client.IsLoggedIn)
        {
            yield return StartCoroutine(client.GetCompensations(OnCompensationsDownloaded));
        }

        SetLoadResponse(true, true);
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

    /// <summary>A compensation of the dashboard is claimed on the server before it is given.</summary>
    protected override IEnumerator PresentCompensation(KoCompensationData compensationData)
    {
        if (compensationData.guid != 0 && KoPlayFabManager.Exists)
        {
            yield return StartCoroutine(CatPlayFabManager.Get.ClientAPI.ClaimCompensation(compensationData, null));
        }
    }

    void OnCompensationsDownloaded(KoCompensation[] downloaded)
    {
        for (int i = 0; downloaded != null && i < downloaded.Length; ++i)
        {
            compensations.Add(new KoCompensationData
            {
                id = "dashboard_" + downloaded[i].guid,
                guid = downloaded[i].guid,
                rewards = downloaded[i].rewards
            });
        }
    }
}
