/*
 * Shows the simple okay popup, then closes it with its close animation five seconds after
 * OnInitialize starts the coroutine.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using Quavarel.UI;
using Quavarel.Managers;


public class PopupBanned : PopupSimpleOkay
{

    public override void OnInitialize(params object[] args)
    {
        base.OnInitialize(args);
        StartCoroutine(CloseInSeconds(5.0f));
    }

    private IEnumerator CloseInSeconds(float seconds)
    {
        yield return new WaitForSeconds(seconds);
        AnimateAndClose();
    }

}
