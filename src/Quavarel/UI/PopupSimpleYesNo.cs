/*
 * Yes/no popup that takes the same args as the okay popup: title and description at 0 and 1, a
 * button label at 2, and an atlas and sprite ID for the title image at 3 and 4. CloseYes and
 * CloseNo each store a single boolean in returnValues before closing, so the caller reads the
 * choice from there. BlockerIsInteractable exposes the optional blocker button.
 */
using Quavarel;
using Quavarel.Managers;
using Quavarel.UI;
using UnityEngine;
using UnityEngine.UI;

namespace Quavarel.UI
{
	public class PopupSimpleYesNo : UIPopupBase
	{
		[SerializeField]
		private Text title;

		[SerializeField]
		private Text desc;

		[SerializeField]
		private Text button;

		[SerializeField]
		private Image titleImage;

		[SerializeField]
		protected Button blockerButton;

		/// <summary>
		/// Reads false when no blocker is assigned; setting it then does nothing.
		/// </summary>
		public bool BlockerIsInteractable
		{
			get
			{
				return blockerButton && blockerButton.interactable;
			}
			set
			{
				if (blockerButton)
				{
					blockerButton.interactable = value;
				}
			}
		}

		public override void OnInitialize(object[] args)
		{
			base.OnInitialize(args);
			if (args != null && args.Length >= 2)
			{
				title.text = (string)args[0];
				desc.text = (string)args[1];
				if (args != null && args.Length >= 3)
				{
					if (button != null)
					{
						button.text = (string)args[2];
					}
					if (args.Length >= 5)
					{
						Sprite sprite = KoAssetLoader.LoadSpriteFromAtlas((string)args[3], (string)args[4]);
						if (titleImage != null && sprite != null)
						{
							titleImage.sprite = sprite;
							titleImage.gameObject.SetActive(value: true);
						}
					}
				}
			}
		}

		public void CloseYes()
		{
			// Set before AnimateAndClose so the choice is already stored when closing begins.
			returnValues = new System.Collections.Generic.List<object>
			{
				true
			};
			AnimateAndClose();
		}

		public void CloseNo()
		{
			returnValues = new System.Collections.Generic.List<object>
			{
				false
			};
			AnimateAndClose();
		}
	}
}
