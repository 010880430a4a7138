using System;

namespace Catastrophe
{
	/// <summary>The global UI as the running game (MainGame) drives it: the UI managers, the wallets, the enemy health bar and the duel.</summary>
	public interface IGlobalUI
	{
		CatUIManager MainUI { get; }
		CatUIManager FullscreenUI { get; }
		CatUIManager CombatUI { get; }

		IGlobalButtonHandler ButtonHandler { get; set; }
		PurchaseScaleMode PurchaseScale { get; set; }
		double SoftFunds { get; set; }
		double HardFunds { get; set; }
		double PrestigeFunds { get; set; }
		int PurchasableSlots { get; set; }
		bool ShowOfflineEarningsButton { get; set; }
		bool ShowNoInternet { get; set; }
		bool HasCatBooster { get; }
		bool IsUIDisabledOrTimeStopped { get; }
		HPBarMode HPMode { get; set; }
		float DuelTimePercentage { get; set; }
		float BossTimeRemaining { get; set; }

		void SetGame(IGame game);
		void SetGroupHP(double current, double max, HPAnimStyle animStyle);
		void PresentDuel(Action startSetup, Action finishSetup, string catSpriteID, string dogSpriteID);
		void FinishDuel(bool wonDuel, Action finishOutro);
		void OpenWelcomeBackScreen();
		void CreateNotificationLens();
		void DestroyNotificationLens();
	}
}
