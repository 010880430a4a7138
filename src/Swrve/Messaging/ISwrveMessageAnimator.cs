using UnityEngine;

namespace Swrve.Messaging
{
	/// <summary>
	/// This interface is for customisation of in-app messages. If you add a custom
	/// IMessageAnimator to your IMessageController, you can specify custom
	/// behaviour for animating messages.
	/// 
	/// It is recommended that you extend the SwrveMessageAnimator class.
	/// </summary>
	/// <seealso cref="http://docs.swrve.com/developer-documentation/csharp-integration/customize-in-app-messages/"/>
	public interface ISwrveMessageAnimator
	{

		/// <summary>
		/// Implement this method to customise how the message's graphics and
		/// buttons are animated into their initial positions. The message and
		/// button colliders will be active by the time the animation has begun.
		/// </summary>
		/// <param name="format">The SwrveMessageFormat.</param>
		void InitMessage(SwrveMessageFormat format);

		/// <summary>
		/// Implement this method to customise how an in-app message animates 
		/// into displaying itself.
		/// </summary>
		/// <param name="format">The SwrveMessageFormat.</param>
		void AnimateMessage(SwrveMessageFormat format);

		/// <summary>
		/// Implement this method to customise how individual buttons animate.
		/// This method is invoked during a message's animation sequence.
		/// Depending upon the number of buttons, this method could be called multiple
		/// times, per-button, and possibly simultaneously.
		/// Bear in mind the graphics buttons may be overlapping, depending on the layout
		/// of the message.
		/// </summary>
		/// <param name="button">The button to animate within the message.</param>
		void AnimateButton(SwrveButton button);

		/// <summary>
		/// Implement this method to customise how or if a button when pressed displays a
		/// press animation.
		/// </summary>
		/// <param name="button">The pressed button.</param>
		void AnimateButtonPressed(SwrveButton button);

		/// <summary>
		/// Returns true when all message animations have been completed.
		/// </summary>
		/// <returns><c>true</c>, if the message has been dismissed, <c>false</c> otherwise.</returns>
		/// <param name="format">Format.</param>
		bool IsMessageDismissed(SwrveMessageFormat format);
	}
}
