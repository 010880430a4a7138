using System.Collections.Generic;

namespace Catastrophe
{
	/// <summary>A cat in a browsable list (the catabase, a selection): its neighbours and its other copies.</summary>
	public interface ICatIterator
	{
		CatInstance Instance { get; }
		ICatIterator Next { get; }
		ICatIterator Previous { get; }
		ICatUI catUI { get; }
		List<CatInstance> Variations { get; }
	}
}
