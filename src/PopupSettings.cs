using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Catastrophe;
using Quavarel;
using Quavarel.Managers;
using Quavarel.UI;

/// <summary>
/// The settings popup (ui_popup_settings, opened by the SettingsButton): music and sound effects, which the audio
/// manager keeps in the player preferences, and the cat animations and crit damage numbers, which the player's
/// settings keep and the game follows through the events toggle_anims and toggle_crits.
/// </summary>
public class PopupSettings : UIPopupBase
{
	[SerializeField]
	protected Toggle musicToggle;
	[SerializeField]
	protected Text musicLabel;

	[SerializeField]
	protected Toggle sfxToggle;
	[SerializeField]
	protected Text sfxLabel;

	[SerializeField]
	protected Toggle animsToggle;
	[SerializeField]
	protected Text animsLabel;

	[SerializeField]
	protected Toggle critsToggle;
	[SerializeField]
	protected Text critsLabel;

	public override void OnInitialize(object[] args)
	{
		base.OnInitialize(args);

		musicToggle.isOn = CatBaseAudioManager.Get.isMusicOn;
		sfxToggle.isOn = CatBaseAudioManager.Get.isSFXOn;
		animsToggle.isOn = PlayerInfo.Get.settings.animToggle;
		critsToggle.isOn = PlayerInfo.Get.settings.critToggle;
		Refresh();

		musicToggle.onValueChanged.AddListener(SetMusic);
		sfxToggle.onValueChanged.AddListener(SetSFX);
		animsToggle.onValueChanged.AddListener(SetAnims);
		critsToggle.onValueChanged.AddListener(SetCrits);
	}

	public void SetMusic(bool on)
	{
		CatBaseAudioManager.Get.setMusicState(on);
		Refresh();
	}

	public void SetSFX(bool on)
	{
		CatBaseAudioManager.Get.setSFXState(on);
		Refresh();
	}

	public void SetAnims(bool on)
	{
		PlayerInfo.Get.settings.animToggle = on;
		KoEvents.DispatchEvent(MainGame.TOGGLE_ANIMS, on);
		Refresh();
	}

	public void SetCrits(bool on)
	{
		PlayerInfo.Get.settings.critToggle = on;
		KoEvents.DispatchEvent(MainGame.TOGGLE_CRITS, on);
		Refresh();
	}

	/// <summary>Each label names its setting and says whether it is on.</summary>
	protected void Refresh()
	{
		SetLabel(musicLabel, "ui_settings_music", CatBaseAudioManager.Get.isMusicOn);
		SetLabel(sfxLabel, "ui_settings_sfx", CatBaseAudioManager.Get.isSFXOn);
		SetLabel(animsLabel, "ui_settings_anims", PlayerInfo.Get.settings.animToggle);
		SetLabel(critsLabel, "ui_settings_crits", PlayerInfo.Get.settings.critToggle);
	}

	protected void SetLabel(Text label, string key, bool on)
	{
		string state = CatLocalizationManager.Get.Translate(on ? "ui_settings_on" : "ui_settings_off");
		label.text = CatLocalizationManager.Get.Translate(key, new Dictionary<string, string>() { { "state", state } });
	}
}
