/*
 * Wraps a single CatInstance as an ICatIterator whose neighbour links and UI are plain settable
 * properties; it offers no variations, always returning null for them.
 */
using System.Collections.Generic;
using Catastrophe;

public class CatInstanceAsIterator : ICatIterator {
	public CatInstanceAsIterator() {
	}

	public CatInstanceAsIterator(CatInstance instance) {
		Instance = instance;
	}

	public ICatIterator Next { get; set; }

	public ICatIterator Previous { get; set; }

	public CatInstance Instance { get; set; }

	public ICatUI catUI { get; set; }

	public List<CatInstance> Variations {
		get {
			return null;
		}
	}
}
