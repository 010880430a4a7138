using Quavarel.Utils;
using UnityEngine;

namespace Quavarel.UI
{
	/// <summary>
	/// Represents an animation that can fade in and out a UI element.
	/// </summary>
	public class UIFadeAnimation : IUIAnimation
	{
		#region Public Properties and Fields
		public readonly float startAlpha;
		public readonly float endAlpha;
		#endregion
		#region Public Constructors
		/// <summary>
		/// Constructs a new instance of <see cref="UIFadeAnimation" />.
		/// </summary>
        public UIFadeAnimation(
			IUIEntity entity, 
			CanvasGroup canvasGroup, 
			float duration, 
			float startAlpha, 
			float endAlpha
		) {
			Entity = entity;
			Duration = duration;
			Group = canvasGroup;

			this.startAlpha = startAlpha;
			this.endAlpha = endAlpha;
		}
		#endregion
		#region IUIAnimation
		public float Duration { get; set; }

		public IUIEntity Entity { get; set; }

		public CanvasGroup Group { get; set; }

		/// <summary>
		/// Mathf.Lerp clamps t to 0..1. A missing or destroyed CanvasGroup is skipped through
		/// Unity's bool conversion.
		/// </summary>
		public virtual void Animate(float t)
		{
			if (Group)
				Group.alpha = Mathf.Lerp(startAlpha, endAlpha, t);
		}
		#endregion
	}
}
