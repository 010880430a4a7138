/// <summary>The game's audio manager: the kinds of sound a button makes (see ButtonAudio).</summary>
public class CatAudioManager : CatBaseAudioManager
{
	public enum ButtonSound
	{
		Confirm,
		Done,
		Award,
		Buy,
		TabChange,
		PanelClose,
	}
}
