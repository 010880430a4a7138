namespace Catastrophe
{
	/// <summary>
	/// The places an actor can stand: each names a point of interest in the scene (CatPosLookup).
	/// CatPos01-CatPos16 are on the ground, CatPos17-CatPos24 on the upper (penthouse) floor.
	/// </summary>
	public enum ActorPosition
	{
		NotSet = 0,
		Undefined = NotSet,
		NoAction,
		OffScreen,

		DogPos1_1,
		DogFXArea1,
		BoxPos,

		CatPos01,
		CatPos02,
		CatPos03,
		CatPos04,
		CatPos05,
		CatPos06,
		CatPos07,
		CatPos08,
		CatPos09,
		CatPos10,
		CatPos11,
		CatPos12,
		CatPos13,
		CatPos14,
		CatPos15,
		CatPos16,
		CatPos17,
		CatPos18,
		CatPos19,
		CatPos20,
		CatPos21,
		CatPos22,
		CatPos23,
		CatPos24,
	}
}
