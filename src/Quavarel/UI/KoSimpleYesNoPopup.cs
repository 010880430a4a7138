/*
 * A popup that fills its title, description and optional icon from positional initialization
 * arguments and reports the user's choice as a single boolean return value. Buttons or callers use
 * CloseWithResult or AnimateAndCloseWithResult. These store the boolean as the popup's only return
 * value, then close, so it can be read back through the base popup's GetReturnValue. The back
 * button maps to a yes result, a no result or nothing, according to endAction.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Quavarel.UI
{
    /// <summary>
    /// Simple yes/no popup that uses content from the initialization arguments.
    /// </summary>
    public class KoSimpleYesNoPopup : UIPopupBase
    {
        public enum EndAction
        {
            ClickYes,
            ClickNo,
            DoNothing
        }

        [SerializeField]
        protected Text titleLabel;

        [SerializeField]
        protected Text descriptionLabel;

        [SerializeField]
        protected Text yesLabel;

        [SerializeField]
        protected Text noLabel;

        [SerializeField]
        protected Image icon;

        public string YesText
        {
            // The getter tolerates an unassigned label and returns an empty string, but the setter
            // writes straight to yesLabel, so the label must be assigned before setting.
            get { return yesLabel ? yesLabel.text : string.Empty; }
            set { yesLabel.text = value; }
        }

        public string NoText
        {
            get { return noLabel ? noLabel.text : string.Empty; }
            set { noLabel.text = value; }
        }

        /// <summary>
        /// Chooses what the back button does; with DoNothing the popup stays open, because
        /// OnBackButtonPressed has no case for it.
        /// </summary>
        public EndAction endAction = EndAction.DoNothing;

        public override void OnInitialize(object[] args)
        {
            string title = string.Empty;
            string description = string.Empty;
            Sprite iconSprite = null;

            base.OnInitialize(args);

            // Arguments are positional: 0 is the title, 1 the description, 2 the sprite. args
            // itself must not be null, since Length is read. An argument of the wrong type becomes
            // null through 'as', so a non-string title clears the label. Example: args {"Quit?"}
            // sets the title, leaves the description empty and hides the icon.
            if (args.Length >= 1)
            {
                title = args[0] as string;
            }

            if (args.Length >= 2)
            {
                description = args[1] as string;
            }

            if (args.Length >= 3)
            {
                iconSprite = args[2] as Sprite;
            }

            if (titleLabel)
            {
                titleLabel.text = title;
            }

            if (descriptionLabel)
            {
                descriptionLabel.text = description;
            }

            if (icon)
            {
                // Without a sprite, the icon object is hidden rather than shown blank; the
                // previously assigned sprite stays on the hidden Image.
                if (iconSprite)
                {
                    icon.sprite = iconSprite;
                    icon.gameObject.SetActive(true);
                }
                else
                {
                    icon.gameObject.SetActive(false);
                }
            }
        }

        public virtual void CloseWithResult(bool result)
        {
            // The result is stored before closing, because returnValues ignores assignments once
            // IsClosedOrClosing is set, and closing sets it.
            returnValues = new List<object> { result };
            Close();
        }


        public virtual void AnimateAndCloseWithResult(bool result)
        {
            returnValues = new List<object> { result };
            AnimateAndClose();
        }

        protected override void OnBackButtonPressed()
        {
            switch (endAction)
            {
                case EndAction.ClickYes:
                    AnimateAndCloseWithResult(true);
                    break;
                case EndAction.ClickNo:
                    AnimateAndCloseWithResult(false);
                    break;
            }
        }
    }
}
