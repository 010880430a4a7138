using System;
using Quavarel;
using Quavarel.Managers;
using Quavarel.Utils;

/// <summary>
/// The game's save: encrypted with <see cref="CatCryptography"/>, pushed to the PlayFab cloud save,
/// and watching that the save keeps belonging to the same player.
/// </summary>
public class CatSerializationManager : KoSerializationManager
{
    public const string SAVE_UUID_DIFFERENT = "saveUUIDDifferent";

    /// <summary>
    /// The PlayFab account the last save or load went to; null when nothing is to be compared.
    /// </summary>
    public string previousUUID;

    /// <summary>
    /// The game saves when it quits, when it loses focus, and checks each local save it writes.
    /// </summary>
    public CatSerializationManager()
    {
        saveOnDestroy = true;
        saveOnFocus = true;
        validateLocalSaves = true;
    }

    public static new CatSerializationManager Get
    {
        get { return KoSingletonManager<KoSerializationManager>.Get as CatSerializationManager; }
    }

    protected override void Initialize()
    {
        Encryptor = CatCryptography.Get.Encryptor;
        Decryptor = CatCryptography.Get.Decryptor;
        if (KoPlayFabManager.Exists)
        {
            CloudSaveSource = KoPlayFabManager.Get;
        }

        base.Initialize();
    }

    public override bool Load(int redundantDepth = 0)
    {
        bool result = base.Load(redundantDepth);
        CheckSaveDestination();
        return result;
    }

    public override bool Save(int redundantDepth = 0)
    {
        CheckSaveDestination();
        return base.Save(redundantDepth);
    }

    /// <summary>
    /// Saves locally and pushes to the cloud now, without waiting for the cloud save delay.
    /// </summary>
    public bool SaveLocalAndCloud()
    {
        lastSavedCloudTime = new DateTime();
        return Save(0);
    }

    /// <summary>
    /// Tells the game (<see cref="SAVE_UUID_DIFFERENT"/>, previous and new id) when the PlayFab account the save
    /// goes to has changed, as when the player signs in to another account.
    /// </summary>
    protected void CheckSaveDestination()
    {
        string uuid = (KoPlayFabManager.Exists && KoPlayFabManager.Get.ClientAPI != null) ? KoPlayFabManager.Get.ClientAPI.PlayFabID : null;
        if (!string.IsNullOrEmpty(uuid))
        {
            if (!string.IsNullOrEmpty(previousUUID) && previousUUID != uuid)
            {
                KoEvents.DispatchEvent(SAVE_UUID_DIFFERENT, previousUUID, uuid);
            }
            previousUUID = uuid;
        }
    }
}
