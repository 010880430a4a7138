/*
 * Loads game prefabs and textures, filling the managed asset lookup table from the
 * ManagedAssetBundleData JSON before the base loader initializes. Cat textures are found beside
 * the cat's managed resource path, and prefabs are loaded by the name of a PrefabID or ActorID
 * value.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Quavarel;
using Quavarel.Managers;
using Catastrophe;

public class CatPrefabLoader : KoPrefabLoader
{
    public static new CatPrefabLoader Get { get { return KoSingletonManager<KoPrefabLoader>.Get as CatPrefabLoader; } }
    public static new CatPrefabLoader GetAsIs { get { return KoSingletonManager<KoPrefabLoader>.GetAsIs as CatPrefabLoader; } }

    public override void Initialize()
    {
        List<KoManagedAssetData> managedAssetDataList = KoAssetLoader.LoadJSONList<KoManagedAssetData>("StaticData/ManagedAssetBundleData");
        // Keyed by id, so a later entry with a repeated id replaces the earlier one.
        managedAssetDataLookupTable = new Dictionary<string, KoManagedAssetData>();
        for(int i = 0; i < managedAssetDataList.Count; i++)
        {
            KoManagedAssetData data = managedAssetDataList[i];
            managedAssetDataLookupTable[data.id] = data;
        }
        base.Initialize();
    }

    /// <summary>
    /// Swaps the last path segment of the cat's resourcePath for textureName, so
    /// "Cats/Tabby/TabbyPrefab" with "Fur" gives "Cats/Tabby/Fur", which is then loaded from
    /// Resources.
    /// </summary>
    public static Texture2D GetCatTexturePath(CatData data, string textureName)
    {
        KoManagedAssetData managedAssetData = Get.GetManagedAssetData(data.actorID.ToString());

        string folder = managedAssetData.resourcePath;
        string directory = folder.Replace(Path.GetFileName(folder), textureName);
        return Resources.Load<Texture2D>(directory);
    }

    public GameObject LoadPrefabDirect(PrefabID prefabID)
    {
        return LoadPrefabDirect(prefabID.ToString());
    }

    public GameObject LoadPrefabDirect(ActorID actorID)
    {
        return LoadPrefabDirect(actorID.ToString());
    }
}
