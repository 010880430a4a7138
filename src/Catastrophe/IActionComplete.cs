namespace Catastrophe
{
	/// <summary>Told when an actor has finished performing an action.</summary>
	public interface IActionComplete
	{
		void Trigger(ActionID actionID);
	}
}
