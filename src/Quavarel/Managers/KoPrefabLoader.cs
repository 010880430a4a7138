/*
 * Turns prefab ids into Resources paths and loads them synchronously with Resources.Load. Each id
 * is looked up in a table of managed asset rows, which Initialize creates empty if none exists,
 * and the id itself is used as the path when no row or path is found. LoadPrefab wraps the same
 * synchronous load as a coroutine and invokes its callback in the first step. Sprites are read as
 * PNG files from the streaming assets folder, decoded into textures and cached by "atlas/sprite"
 * key. The callback form of the sprite loader falls back to KoAssetLoader's atlas loader.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace Quavarel.Managers
{
    /// <summary>
    /// Loads prefabs by id: a managed asset row maps the id to its path under Resources, else the id is the path.
    /// Sprites of atlases shipped in the streaming assets are loaded from "atlas/sprite.png".
    /// </summary>
    public class KoPrefabLoader : KoSingletonManager<KoPrefabLoader>
    {
        #region Constants
        public const string LOG_CATEGORY = "Prefabs";
        #endregion

        #region Variables
        protected Dictionary<string, KoManagedAssetData> managedAssetDataLookupTable;
        /// <summary>
        /// Cache keyed by "atlasPath/spriteName". It also stores null for a missing file, so the
        /// disk is not checked again for that key.
        /// </summary>
        protected Dictionary<string, Sprite> streamingSprites = new Dictionary<string, Sprite>();
        #endregion

        #region MonoBehaviour Methods
        protected override void Awake()
        {
            base.Awake();
            Initialize();
        }
        #endregion

        #region Public Methods
        public virtual void Initialize()
        {
            // An existing table is kept, so calling Initialize again does not discard rows already
            // in it.
            if (managedAssetDataLookupTable == null)
            {
                managedAssetDataLookupTable = new Dictionary<string, KoManagedAssetData>();
            }
        }

        public KoManagedAssetData GetManagedAssetData(string id)
        {
            KoManagedAssetData data = null;
            if (managedAssetDataLookupTable != null && id != null)
            {
                managedAssetDataLookupTable.TryGetValue(id, out data);
            }
            return data;
        }

        public GameObject LoadPrefabDirect(string id)
        {
            KoManagedAssetData data = GetManagedAssetData(id);
            // A row with an empty resourcePath is treated like no row, and the id is used as the
            // path.
            string path = (data != null && !string.IsNullOrEmpty(data.resourcePath)) ? data.resourcePath : id;
            // Resources.Load returns null when nothing is found at the path; that case is logged
            // below and null is returned.
            GameObject prefab = Resources.Load<GameObject>(path);
            if (prefab == null)
            {
                KoLogger.LogError(LOG_CATEGORY, string.Format("[KoPrefabLoader] No prefab \"{0}\" at \"{1}\"", id, path));
            }
            return prefab;
        }

        /// <summary>
        /// Loads the prefab and hands it to the callback: at once for a prefab under Resources (the coroutine's first
        /// step runs inside StartCoroutine, so callers such as TapPanel have it before StartCoroutine returns).
        /// </summary>
        public IEnumerator LoadPrefab(string id, Action<GameObject> callback)
        {
            GameObject prefab = LoadPrefabDirect(id);
            // On failure the callback is never invoked, so a caller waiting on it gets nothing
            // back.
            if (callback != null && prefab != null)
            {
                callback(prefab);
            }
            yield break;
        }

        public Sprite LoadSpriteFromSteamingAssets(string atlasPath, string spriteName)
        {
            // A null atlasPath concatenates as empty, giving a key such as "/icon".
            string key = atlasPath + "/" + spriteName;
            Sprite sprite;
            if (!streamingSprites.TryGetValue(key, out sprite))
            {
                // A null atlasPath is treated as empty, so the PNG is looked for directly under
                // the streaming assets folder.
                string path = Path.Combine(Path.Combine(Application.streamingAssetsPath, atlasPath ?? string.Empty), spriteName + ".png");
                if (File.Exists(path))
                {
                    // The 2x2 size is only a starting size; LoadImage resizes the texture to the
                    // decoded image's dimensions.
                    Texture2D texture = new Texture2D(2, 2);
                    texture.LoadImage(File.ReadAllBytes(path));
                    // The sprite covers the whole texture, with its pivot at the centre.
                    sprite = Sprite.Create(texture, new Rect(0f, 0f, texture.width, texture.height), new Vector2(0.5f, 0.5f));
                    sprite.name = spriteName;
                }
                // Stored even when null, so a later call for a missing file goes straight to the
                // atlas fallback.
                streamingSprites[key] = sprite;
            }
            return sprite;
        }

        public void LoadSpriteFromSteamingAssets(string atlasPath, string spriteName, Action<Sprite> callback)
        {
            Sprite sprite = LoadSpriteFromSteamingAssets(atlasPath, spriteName);
            if (sprite == null)
            {
                // Reached when the file is missing now or was cached as missing earlier.
                sprite = KoAssetLoader.LoadSpriteFromAtlas(atlasPath, spriteName);
            }
            if (callback != null)
            {
                // Always invoked when given, possibly with null if both sources failed.
                callback(sprite);
            }
        }
        #endregion
    }
}
