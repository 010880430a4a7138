/*
 * Fills the popup's title text, description text and icon sprite from up to three initialization
 * arguments after the base popup setup. Missing arguments leave the empty-string or null defaults,
 * and an unassigned label or image is skipped.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Quavarel.UI
{
	public class KoSimpleOkayPopup : UIPopupBase
	{
		[SerializeField]
		protected Text titleLabel;
		[SerializeField]
		protected Text descriptionLabel;
		[SerializeField]
		protected Image icon;

		public override void OnInitialize(params object[] args)
		{
			string title = string.Empty;
			string description = string.Empty;
			Sprite iconSprite = null;

			base.OnInitialize(args);
			// An argument that is present but of another type becomes null through the as cast.
			if (args.Length >= 1) title = args[0] as string;
			if (args.Length >= 2) description = args[1] as string;
			if (args.Length >= 3) iconSprite = args[2] as Sprite;

			if (titleLabel) titleLabel.text = title;
			if (descriptionLabel) descriptionLabel.text = description;
			if (icon) icon.sprite = iconSprite;
		}
	}

}
