namespace Catastrophe
{
	/// <summary>The world the player is in: its data, its index among the worlds and how many times the worlds have looped.</summary>
	public class WorldInstance
	{
		public WorldData data;
		public int worldIndex;
		public int worldCloneNumber;
	}
}
