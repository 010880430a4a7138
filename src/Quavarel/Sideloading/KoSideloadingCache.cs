/*
 * Caches sideloaded file contents on disk, each under a name made from a hash of its asset id,
 * next to a JSON index that maps asset ids to their meta data. The index is loaded by BeginLoad,
 * or lazily on the first access through Index. A missing or unreadable index file starts an empty
 * index. A file counts as cached only when both its index entry and its .bin file exist.
 * StoreAsset writes the content, updates the in-memory index and rewrites the whole index file,
 * logging any error instead of throwing it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Newtonsoft.Json;
using Quavarel.Managers;

namespace Quavarel.Sideloading
{
    /// <summary>
    /// Keeps the sideloaded files on disk (persistentDataPath/sideloading), with an index of their meta data,
    /// so that a file downloaded once is read locally afterwards.
    /// </summary>
    public class KoSideloadingCache : KoLoadableManager<KoSideloadingCache>, ILoadable
    {
        #region Constants
        public const string LOG_CATEGORY = "Caching";
        protected const string CACHE_DIRECTORY = "sideloading";
        protected const string INDEX_FILE = "index.json";
        #endregion

        #region Types
        public delegate void GetAssetAsyncCallback<T>(T result);
        #endregion

        #region Variables
        protected Dictionary<string, SLAssetMetaData> index;
        #endregion

        #region ILoadable
        public override int LoadPrority
        {
            get { return -20; }
        }

        public IEnumerator BeginLoad()
        {
            LoadIndex();
            yield break;
        }

        public void ResetData()
        {
            // With the index cleared, the next Index access or BeginLoad reads it again from disk.
            index = null;
        }

        public LoadResponse GetLoadResponse()
        {
            // LoadIndex always leaves a non-null index, so once it has run the load counts as
            // complete and successful.
            return new LoadResponse { loadComplete = index != null, success = index != null };
        }

        bool ILoadable.IsLoaded
        {
            get { return IsLoaded; }
            set { IsLoaded = value; }
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// The meta data of the cached file, or null if it is not cached. The build ships no baked
        /// meta data, so only the downloaded files are known whatever <paramref name="allowBakedMetadata"/> says.
        /// </summary>
        public SLAssetMetaData? GetAssetMetaData(string assetID, bool allowBakedMetadata)
        {
            SLAssetMetaData metaData;
            // The null check is needed because Dictionary.TryGetValue throws on a null key.
            if (assetID != null && Index.TryGetValue(assetID, out metaData))
            {
                return metaData;
            }
            return null;
        }

        /// <summary>
        /// The cached file's content, or null if it is not cached.
        /// </summary>
        public byte[] GetAsset(string assetID)
        {
            byte[] result = null;
            // The index is checked before the disk. A .bin file with no index entry is therefore
            // never returned, and an entry whose file has gone gives null.
            if (GetAssetMetaData(assetID, false) != null)
            {
                string path = GetAssetPath(assetID);
                try
                {
                    if (File.Exists(path))
                    {
                        result = File.ReadAllBytes(path);
                    }
                }
                catch (Exception exception)
                {
                    KoLogger.LogException(exception);
                }
            }
            return result;
        }

        /// <summary>
        /// Runs synchronously: the callback is invoked before this method returns.
        /// </summary>
        public void GetAssetAsync(string assetID, GetAssetAsyncCallback<byte[]> callback)
        {
            byte[] result = GetAsset(assetID);
            if (callback != null)
            {
                callback(result);
            }
        }

        /// <summary>
        /// Writes a downloaded file to the cache and records its meta data.
        /// </summary>
        public void StoreAsset(SLAssetMetaData metaData, byte[] content)
        {
            try
            {
                Directory.CreateDirectory(CachePath);
                // Null content is stored as an empty file, so the asset reads back as a
                // zero-length array rather than null. If this write fails, the index is left
                // untouched.
                File.WriteAllBytes(GetAssetPath(metaData.id), content ?? new byte[0]);
                Index[metaData.id] = metaData;
                // The Index access on the line above has already loaded the field. If this write
                // fails, the in-memory entry remains and the asset still counts as cached for the
                // rest of the session.
                File.WriteAllText(Path.Combine(CachePath, INDEX_FILE), JsonConvert.SerializeObject(index));
            }
            catch (Exception exception)
            {
                KoLogger.LogException(exception);
            }
        }
        #endregion

        #region Protected Methods
        protected string CachePath
        {
            get { return Path.Combine(Application.persistentDataPath, CACHE_DIRECTORY); }
        }

        protected Dictionary<string, SLAssetMetaData> Index
        {
            get
            {
                if (index == null)
                {
                    LoadIndex();
                }
                return index;
            }
        }

        protected string GetAssetPath(string assetID)
        {
            // The file name is the asset id's 32-bit hash as eight lowercase hex digits; for
            // example, a hash of 255 gives 000000ff.bin.
            return Path.Combine(CachePath, HashedString.StringToUInt(assetID).ToString("x8") + ".bin");
        }

        protected void LoadIndex()
        {
            // Clearing the field first means a failed read never leaves the previous index in
            // place.
            index = null;
            string path = Path.Combine(CachePath, INDEX_FILE);
            try
            {
                if (File.Exists(path))
                {
                    index = JsonConvert.DeserializeObject<Dictionary<string, SLAssetMetaData>>(File.ReadAllText(path));
                }
            }
            catch (Exception exception)
            {
                KoLogger.LogException(exception);
            }
            // A missing file, a read or parse error, or a file holding the JSON value null all end
            // here with an empty index.
            if (index == null)
            {
                index = new Dictionary<string, SLAssetMetaData>();
            }
            KoLogger.Log(LOG_CATEGORY, string.Format("[KoSideloadingCache] {0} cached files", index.Count));
        }
        #endregion
    }
}
