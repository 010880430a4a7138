using UnityEngine;
using Quavarel;

/// <summary>
/// Helper class used to log simple events.
/// useful for animation events, button events, etc.
/// </summary>
public class OnEventLogger : KoBaseMonoBehaviour 
{	
	public OnEventLogger()
	{
	}

	/// <summary>
	/// Public and parameterless so animation events and UI button events can target it.
	/// </summary>
	public void Send()
	{
		Debug.Log("<b>Hit Event</b> " + name);
	}

}
