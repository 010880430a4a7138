using System.Collections.Generic;

namespace Catastrophe
{
	/// <summary>What the game asks of the UI populator: the views of cats, slots and enemies, and the effects it spawns.</summary>
	public interface IUIPopulator
	{
		ICatUI AddCat(ActorID actorID, int listIndex, bool needsFlyingPlatform, bool startDead);
		ICatSlotUI AddCatSlot(int slotIndex);
		ICatSlotUI InsertCatSlot(int index);
		IDogUI AddDog(ActorID actorID, bool isCommon, bool isHighFrequency, float sizeScale, List<ActorID> reservedActors);
		void ClearActors();
		void SetCatListViewPos(int catListIndex);
		double GetTapDamage();
		void CreateCurrencyObjectAndForget(PrefabID prefabID, double currencyAmount, ActorPosition actorPos, float destroyInSeconds, bool spawnOnActor, string sortLayerName);
	}
}
