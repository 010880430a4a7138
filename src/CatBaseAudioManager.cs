/*
 * Keeps the player's music and sound effects switches as "1" or "0" strings in PlayerPrefs,
 * writing them to disk on every change.
 */
using UnityEngine;
using Quavarel.Managers;

/// <summary>The player's music and sound effects switches, kept in the player preferences.</summary>
public class CatBaseAudioManager : KoSingletonManager<CatBaseAudioManager>
{
	public const string MUSIC_ON_PREF = "musicOn";
	public const string SFX_ON_PREF = "sfxOn";

	public bool isMusicOn
	{
		// Any stored value other than "0", or no value at all, reads as on.
		get { return PlayerPrefs.GetString(MUSIC_ON_PREF, "1") != "0"; }
	}

	public bool isSFXOn
	{
		get { return PlayerPrefs.GetString(SFX_ON_PREF, "1") != "0"; }
	}

	public void setMusicState(bool on)
	{
		PlayerPrefs.SetString(MUSIC_ON_PREF, on ? "1" : "0");
		PlayerPrefs.Save();
	}

	public void setSFXState(bool on)
	{
		PlayerPrefs.SetString(SFX_ON_PREF, on ? "1" : "0");
		PlayerPrefs.Save();
	}
}
