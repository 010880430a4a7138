/*
 * Pairs a label with a callback that returns a string, for a button to show and invoke.
 */
namespace Catastrophe
{
	internal class ButtonAction 
	{
		public delegate string ButtonFunc();
		
		public string buttonText ;
		public ButtonFunc action;
		
		public ButtonAction(string buttonText, ButtonFunc action)
		{
			this.action = action;
			this.buttonText = buttonText;
		}
	}
}
