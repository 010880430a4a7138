using UnityEngine;

/// <summary>
/// Loading steps
/// </summary>
public enum LoadingSteps
{
	/// <summary>
	/// Values run from 0 to 3 in declaration order.
	/// </summary>
	Connecting,
	DownloadingText,
	DownloadingTextures,
	Completed
}
