namespace Catastrophe
{
	/// <summary>The slots a cat can stand in; CatSlotNN = NN, in the order they are bought.</summary>
	public enum CatSlotID
	{
		Null = 0,
		CatSlot01 = 1,
		CatSlot02 = 2,
		CatSlot03 = 3,
		CatSlot04 = 4,
		CatSlot05 = 5,
		CatSlot06 = 6,
		CatSlot07 = 7,
		CatSlot08 = 8,
		CatSlot09 = 9,
		CatSlot10 = 10,
		CatSlot11 = 11,
		CatSlot12 = 12,
		CatSlot13 = 13,
		CatSlot14 = 14,
		CatSlot15 = 15,
		CatSlot16 = 16,
		CatSlot17 = 17,
		CatSlot18 = 18,
		CatSlot19 = 19,
		CatSlot20 = 20,
		CatSlot21 = 21,
		CatSlot22 = 22,
		CatSlot23 = 23,
		CatSlot24 = 24,
		CatSlot2 = CatSlot02,
		CatSlot6 = CatSlot06,
		Target = 98,
		Invalid = 99,
	}
}
