namespace Catastrophe
{
	/// <summary>A UI tweak that holds its priority for the time left on its timer.</summary>
	public class PriorityTimer
	{
		public int priority;
		public float timer;
	}
}
