/*
 * Local cache for downloaded files, each stored as JSON of a CachedFile at
 * persistentDataPath/name.bin, holding a version number and either text or bytes. Text is
 * encrypted with encryptor when one is set; binary never is. Readers decrypt only when asked to
 * and when a decryptor is set. IsFileVersionNewer decides whether to download again, and
 * GetCachedTextFile and GetCachedBinaryFile return content only when the stored version matches
 * under a mask.
 */
namespace Quavarel.Net
{
	using System.IO;
	using System.Security.Cryptography;

	using UnityEngine;
	using Newtonsoft.Json;
	using Quavarel.Managers;
	
	public abstract partial class DataDownloader<DerivedType> : KoSingletonManager<DerivedType>, IDataDownloader where DerivedType : KoBaseMonoBehaviour, ILoadable
	{
		[System.Serializable]
		protected struct CachedFile
		{
			public uint version;
			public string content;
			public byte[] binary;
		}

		public void ClearCache()
		{
			// Deletes only the StaticData folder and everything in it, so it clears just the
			// entries whose name starts with that folder.
			DirectoryInfo cacheDir = new DirectoryInfo(Application.persistentDataPath + "/StaticData");
			if (cacheDir.Exists)
			{
				cacheDir.Delete(true);
			}
		}

		private string GetCachedFilePath(string name)
		{
			return (string.Format("{0}/{1}.bin", Application.persistentDataPath, name));
		}

		protected virtual void CacheFile(string name, string source, Version version)
		{
			// name may contain subfolders, so the parent folder is created before writing.
			var cacheDir = new DirectoryInfo(Path.GetDirectoryName(this.GetCachedFilePath(name)));
			if (!cacheDir.Exists)
			{
				cacheDir.Create();
			}

			// Cache download
			var cacheData = new CachedFile()
			{
				version = version.AsUInt,
				content = source,
			};

			// Encryption wraps the whole JSON, version included, so the file must be decrypted
			// before it can be parsed.
			string jsonValue = JsonConvert.SerializeObject(cacheData);
			if (this.encryptor != null)
			{
				jsonValue = encryptor.Encrypt(jsonValue);
			}

			var writer = new StreamWriter(this.GetCachedFilePath(name));
			writer.Write(jsonValue);
			writer.Dispose();
			writer = null;
		}

		protected virtual void CacheFile(string name, byte[] source, Version version)
		{
			var cacheDir = new DirectoryInfo(Path.GetDirectoryName(this.GetCachedFilePath(name)));
			if (!cacheDir.Exists)
			{
				cacheDir.Create();
			}

			// Cache download
			var cacheData = new CachedFile()
			{
				version = version.AsUInt,
				binary = source,
			};

			// Json.NET writes the byte array as a base64 string inside the JSON.
			string jsonValue = JsonConvert.SerializeObject(cacheData);

			var writer = new StreamWriter(this.GetCachedFilePath(name));
			writer.Write(jsonValue);
			writer.Dispose();
			writer = null;
		}

		protected virtual bool IsFileVersionNewer(string name, Version version, bool encrypt)
		{
			// Downloading is the default when no cache file exists or it cannot be parsed.
			bool shouldDownload = true;

			string filePath = this.GetCachedFilePath(name);
			if (File.Exists(filePath))
			{
				// Read all text
				var sr = new StreamReader(filePath);
				var jsonValue = sr.ReadToEnd();
				sr.Dispose();
				sr = null;
				if (decryptor != null)
				{
					if (encrypt)
					{
						jsonValue = decryptor.Decrypt(jsonValue);
					}
				}
				try
				{
					var cacheData = JsonConvert.DeserializeObject<CachedFile>(jsonValue);

					// Otherwise true only when the requested version is greater than the cached
					// one; an equal version keeps the cache.
					shouldDownload = (version > (Version)cacheData.version);
				}
				catch
				{
					shouldDownload = true;
				}
			}

			return (shouldDownload);
		}

		/// <summary>
		/// Returns false with a default CachedFile when the file is missing or its JSON cannot be
		/// parsed; errors from opening or reading the file are not caught.
		/// </summary>
		protected bool GetCachedFile(string name, bool decrypt, out CachedFile result)
		{
			bool hasCachedFile = false;

			result = default(CachedFile);
			string filePath = this.GetCachedFilePath(name);
			if (File.Exists(filePath))
			{
				// Read all text
				var sr = new StreamReader(filePath);
				var jsonValue = sr.ReadToEnd();
				sr.Dispose();
				sr = null;
				if (decryptor != null)
				{
					if (decrypt)
					{
						jsonValue = decryptor.Decrypt(jsonValue);
					}
				}
				try
				{
					CachedFile cachedFile = JsonConvert.DeserializeObject<CachedFile>(jsonValue);
					result = cachedFile;
					hasCachedFile = true;
				}
				catch
				{
					hasCachedFile = false;
				}
			}

			return (hasCachedFile);
		}

		/// <summary>
		/// The default mask ignores the low 8 bits: cached 0x01020305 matches requested 0x010203FF,
		/// but 0x01020405 does not. Returns null when there is no usable match.
		/// </summary>
		protected virtual string GetCachedTextFile(string name, Version version, uint versionMask = 0xFFFFFF00)
		{
			KoLogger.Log(LOG_CATEGORY, string.Format("Trying to get cached file {0}", name));
			string result = null;

			CachedFile cachedFile;
			if (this.GetCachedFile(name, true, out cachedFile) && ((cachedFile.version & versionMask) == (version.AsUInt & versionMask)))
			{
				KoLogger.Log(LOG_CATEGORY, string.Format("Successfully got cached file"));
				result = cachedFile.content;
			}

			return (result);
		}
		
		protected virtual byte[] GetCachedBinaryFile(string name, Version version, uint versionMask = 0xFFFFFF00)
		{
			byte[] result = null;

			CachedFile cachedFile;
			// Reads without decryption, matching CacheFile's unencrypted binary write.
			if (this.GetCachedFile(name, false, out cachedFile) && ((cachedFile.version & versionMask) == (version.AsUInt & versionMask)))
			{
				result = cachedFile.binary;
			}

			return (result);
		}
	}
}
