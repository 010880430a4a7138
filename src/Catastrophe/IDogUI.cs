using UnityEngine;

namespace Catastrophe
{
	/// <summary>The view of an enemy in the arena (DogController and the health bar and timer views beside it).</summary>
	public interface IDogUI : IWidgetUI
	{
		ActorID ActorID { get; }
		ActorPosition ActorPos { get; set; }
		Vector2 FlatPosition { get; }
		bool Show { get; set; }
		HPBarMode HPMode { set; }
		float BossTimeRemaining { get; set; }

		void SetActorPosition(ActorPosition value, bool force);
		void SetHP(double current, double max);
		void Recoil(DogController.RecoilType recoilType, bool backgroundFX);
		void PerformAction(ActionID action, ITriggerDamage damageTrigger);
		void SetUpDamageTrigger(ITriggerDamage damageTrigger);
		void DespawnDeath();
		void SetWidgetContainer(IWidgetContainerUI widgetContainer);
		void RemoveFromContainer();
	}
}
