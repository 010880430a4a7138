using System.Collections.Generic;

namespace Catastrophe
{
	/// <summary>An owned cat as the roster screens handle it.</summary>
	public interface ICatEntry
	{
		CatInstance Instance { get; }
		int NumberOfBoostedStars { get; }
		bool IsLocked { get; }
		void LockCat();
		void IncreaseStars();
		void RemoveFromInventory();
		bool CalculateIsCatUniqueOrUsable(List<ActorID> usedUniqueCats);
	}
}
