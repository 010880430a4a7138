/*
 * Turns cached asset bytes into UTF-8 strings, either synchronously through GetAsset or inside the
 * callback of GetAssetAsync.
 */
using System;
using System.Text;

using Quavarel;
using Quavarel.Sideloading;

namespace Quavarel.Sideloading
{
	public static class SLCacheTextExtensions
	{
		/// <summary>
		/// Returns null when the cache has no bytes for the id. A non-Text type recorded in the
		/// metadata only triggers a warning, and the bytes are decoded anyway.
		/// </summary>
		public static string GetText(this KoSideloadingCache cache, string assetID)
		{
			string result = null;

			byte[] binary = cache.GetAsset(assetID);

			SLAssetMetaData? metaData = cache.GetAssetMetaData(assetID, true);
			if (metaData != null)
			{
				if (metaData.Value.assetType != SLAssetType.types.Text)
				{
					KoLogger.LogWarning("Caching", String.Format("GetText: The asset `{0}` is marked as the type `{1}` instead of `{2}`",
						assetID,
						metaData.Value.assetType,
						SLAssetType.types.Text));
				}
			}

			if (binary != null)
			{
				try
				{
					// Encoding.UTF8 puts replacement characters in place of invalid byte sequences
					// rather than throwing.
					result = Encoding.UTF8.GetString(binary);
				}
				catch (Exception exception)
				{
					KoLogger.LogException(exception);
				}
			}

			return result;
		}

		/// <summary>
		/// Decodes the same way as GetText but delivers the result through the callback. The result
		/// is null when no bytes come back, and a null callback is skipped.
		/// </summary>
		public static void GetTextAsync(
			this KoSideloadingCache cache,
			string assetID,
			KoSideloadingCache.GetAssetAsyncCallback<string> callback)
		{
			SLAssetMetaData? metaData = cache.GetAssetMetaData(assetID, true);
			if (metaData != null)
			{
				if (metaData.Value.assetType != SLAssetType.types.Text)
				{
					KoLogger.LogWarning("Caching", String.Format("GetTextAsync: The asset `{0}` is marked as the type `{1}` instead of `{2}`",
						assetID,
						metaData.Value.assetType,
						SLAssetType.types.Text));
				}
			}

			cache.GetAssetAsync(assetID, (binary) =>
			{
				string result = null;
				if (binary != null)
				{
					try
					{
						result = Encoding.UTF8.GetString(binary);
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
