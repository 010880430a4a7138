/*
 * Wait popup whose title comes from args[0]. args[1] may carry a callback, and the close button is
 * shown only when that callback is non-null. Clicking close runs the callback with this popup,
 * then animates the popup closed.
 */
using System;
using Catastrophe;
using Quavarel;
using Quavarel.Managers;
using Quavarel.UI;
using Quavarel.Utils;
using UnityEngine;
using UnityEngine.UI;

namespace Quavarel.UI
{
	public class PopupSimpleWait : UIPopupBase
	{
		[SerializeField]
		private Text title;

		[SerializeField]
		private Button closeButton;

		private Action<PopupSimpleWait> closeAction;

		public override void OnInitialize(object[] args)
		{
			base.OnInitialize(args);
			if (args != null && args.Length >= 1)
			{
				title.text = (string)args[0];
			}
			if (args != null && args.Length >= 2)
			{
				// A null entry casts to null, which hides the close button.
				closeAction = (Action<PopupSimpleWait>)args[1];
			}
			if (closeButton != null)
			{
				closeButton.gameObject.SetActive(closeAction != null);
			}
		}

		public void OnClickClose()
		{
			if (closeAction != null)
			{
				closeAction(this);
			}
			AnimateAndClose();
		}

		public override void OnTerminate()
		{
			base.OnTerminate();
		}
	}
}
