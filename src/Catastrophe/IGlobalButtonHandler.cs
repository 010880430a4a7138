namespace Catastrophe
{
	/// <summary>The game behind the buttons of the global UI (MainGame): the global UI passes their clicks on to it.</summary>
	public interface IGlobalButtonHandler
	{
		void ClickFightBoss();
		void HitQTButton();
	}
}
