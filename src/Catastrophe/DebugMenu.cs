using System;
using Quavarel;
using Quavarel.Debugging;

namespace Catastrophe
{
	/// <summary>
	/// The game's debug buttons: each is shown by the debugger (KoDebugger) under its label; its action runs when it
	/// is pressed and may return a new label for the button (null keeps the label).
	/// </summary>
	public static class DebugMenu
	{
		public static void AddButton(string label, Func<string> action)
		{
			KoDebugger.AddGeneralButton(label, new KoDebugButton.KoDebugButtonActionReplaceText(action));
		}
	}
}
