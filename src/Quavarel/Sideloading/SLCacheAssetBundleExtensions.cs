/*
 * Builds platform-specific asset keys from a key template and uses them to look up bundle
 * metadata, sideloader contexts and bundle bytes. With the default template, asset "hero" on
 * platform P becomes "Bundles/P/hero". A null or empty template leaves the id unchanged.
 */
using System;

using UnityEngine;

using Quavarel;
using Quavarel.Sideloading;

namespace Quavarel.Sideloading
{
	public static class SLCacheAssetBundleExtensions
	{
		public const string PLATFORM_REPLACEMENT = "{platform}";
		public const string ASSET_ID_REPLACEMENT = "{assetID}";
		public const string DEFAULT_KEY_LOOKUP = "Bundles/{platform}/{assetID}";

		public static SLAssetMetaData? GetAssetBundleMetaData(
			this KoSideloadingCache cache,
			string assetID,
			bool allowBakedMetadata = true,
			string keyFormat = DEFAULT_KEY_LOOKUP)
		{
			if (!String.IsNullOrEmpty(keyFormat))
			{
				string platform = Constants.devicePlatform;
				assetID = keyFormat.Replace(ASSET_ID_REPLACEMENT, assetID).Replace(PLATFORM_REPLACEMENT, platform);
			}

			return cache.GetAssetMetaData(assetID, allowBakedMetadata);
		}
		[Obsolete("Use GetAssetBundleMetaData instead")]
		public static bool HasAssetBundle(
			this KoSideloadingCache cache,
			string assetID,
			string keyFormat = DEFAULT_KEY_LOOKUP)
		{
			// True when metadata exists under the formatted key, including baked metadata.
			return cache.GetAssetBundleMetaData(assetID, true, keyFormat) != null;
		}

		/// <summary>
		/// Returns the sideloader context for the formatted key, which GetAssetContext creates in
		/// the UnknownFile state if none exists yet.
		/// </summary>
		public static SLAssetContext GetAssetBundleContext(
			this KoSideloader sideloader,
			string assetID,
			string keyFormat = DEFAULT_KEY_LOOKUP)
		{
			if (!String.IsNullOrEmpty(keyFormat))
			{
				string platform = "Unknown";

				platform = Constants.devicePlatform;

				assetID = keyFormat.Replace(ASSET_ID_REPLACEMENT, assetID).Replace(PLATFORM_REPLACEMENT, platform);
			}

			return sideloader.GetAssetContext(assetID);
		}

		public static void GetAssetBundleAsync(
			this KoSideloadingCache cache,
			string assetID,
			KoSideloadingCache.GetAssetAsyncCallback<AssetBundle> callback,
			 string keyFormat = DEFAULT_KEY_LOOKUP)
		{
			if (!String.IsNullOrEmpty(keyFormat))
			{
				string platform = "Unknown";

				platform = Constants.devicePlatform;

				assetID = keyFormat.Replace(ASSET_ID_REPLACEMENT, assetID).Replace(PLATFORM_REPLACEMENT, platform);
			}

			// A type mismatch only logs a warning; the bytes are still loaded as a bundle.
			SLAssetMetaData? metaData = cache.GetAssetMetaData(assetID, true);
			if (metaData != null)
			{
				if (metaData.Value.assetType != SLAssetType.types.AssetBundle)
				{
					KoLogger.LogWarning("Caching", String.Format("GetAssetBundleAsync: The asset `{0}` is marked as the type `{1}` instead of `{2}`",
						assetID,
						metaData.Value.assetType,
						SLAssetType.types.AssetBundle));
				}
			}

			// The callback receives null when no bytes come back or when loading the bundle
			// throws. A null callback is ignored.
			cache.GetAssetAsync(assetID, (binary) =>
			{
				AssetBundle result = null;
				if (binary != null)
				{
					try
					{
						result = AssetBundle.LoadFromMemory(binary);
					}
					catch (Exception exception)
					{
						KoLogger.LogException(exception);
					}
				}

				if (callback != null)
				{
					callback(result);
				}
			});
		}
	}
}
