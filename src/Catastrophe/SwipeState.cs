namespace Catastrophe
{
	/// <summary>The state of a touch on the screen, as SwipeDetector reads it.</summary>
	public enum SwipeState
	{
		NoTouch = 0,
		Touching,
		SwipeUp,
		SwipeDown,
		SwipeLeft,
		SwipeRight,
		TinySwipe,
	}
}
