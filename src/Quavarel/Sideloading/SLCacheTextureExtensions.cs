/*
 * Decodes cached asset bytes into Texture2D objects, either directly from GetAsset or inside the
 * callback of GetAssetAsync, and warns when the metadata names a type other than Texture.
 */
using System;

using UnityEngine;

using Quavarel;
using Quavarel.Sideloading;

namespace Quavarel.Sideloading
{
	public static class SLCacheTextureExtensions
	{
		/// <summary>
		/// Returns null when the cache has no bytes for the id. A type mismatch is only logged, and
		/// decoding still goes ahead.
		/// </summary>
		public static Texture2D GetTexture(this KoSideloadingCache cache, string assetID)
		{
			Texture2D result = null;

			byte[] binary = cache.GetAsset(assetID);

			SLAssetMetaData? metaData = cache.GetAssetMetaData(assetID, true);
			if (metaData != null)
			{
				if (metaData.Value.assetType != SLAssetType.types.Texture)
				{
					KoLogger.LogWarning("Caching", String.Format("GetTexture: The asset `{0}` is marked as the type `{1}` instead of `{2}`",
						assetID,
						metaData.Value.assetType,
						SLAssetType.types.Texture));
				}
			}

			if (binary != null)
			{
				try
				{
					// The 2x2 size is a placeholder, since LoadImage resizes the texture to the
					// decoded image's dimensions.
					result = new UnityEngine.Texture2D(2, 2);
					result.LoadImage(binary);
				}
				catch (Exception exception)
				{
					KoLogger.LogException(exception);
				}
			}

			return result;
		}

		/// <summary>
		/// Decodes the same way as GetTexture but delivers the result through the callback. The
		/// type warning is logged before the request is made, the result is null when no bytes come
		/// back, and a null callback is skipped.
		/// </summary>
		public static void GetTextureAsync(
			this KoSideloadingCache cache,
			string assetID,
			KoSideloadingCache.GetAssetAsyncCallback<Texture2D> callback)
		{
			SLAssetMetaData? metaData = cache.GetAssetMetaData(assetID, true);
			if (metaData != null)
			{
				if (metaData.Value.assetType != SLAssetType.types.Texture)
				{
					KoLogger.LogWarning("Caching", String.Format("GetTextureAsync: The asset `{0}` is marked as the type `{1}` instead of `{2}`",
						assetID,
						metaData.Value.assetType,
						SLAssetType.types.Texture));
				}
			}

			cache.GetAssetAsync(assetID, (binary) =>
			{
				Texture2D result = null;
				if (binary != null)
				{
					try
					{
						result = new UnityEngine.Texture2D(2, 2);
						result.LoadImage(binary);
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
