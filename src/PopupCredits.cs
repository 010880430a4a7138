/*
 * Shows the credits and closes them as soon as a dialogueEntityStarted event is dispatched.
 */
using UnityEngine;
using Quavarel;
using Quavarel.UI;

public class PopupCredits : UIPopupBase, IEventListener {

  public PopupCredits() : base() {}

  public override void OnInitialize(object[] args) {
    base.OnInitialize(args);

    KoEvents.RegisterEventListener("dialogueEntityStarted", this, epi => {
      AnimateAndClose();
    });
  }
}
