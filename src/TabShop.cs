/*
 * Shop tab panel type that is also an event listener, declared with no members.
 */
using Quavarel;
using Quavarel.UI;
using UnityEngine;
using UnityEngine.UI;

public class TabShop : UIPanelBase, IEventListener
{
}
