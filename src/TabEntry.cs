/*
 * One tab of a tab strip: clicks are reported to the controller given by Initialize, which must be
 * called before any click, and selection swaps sprite, label colour and content visibility. Notify
 * shows the notifier badge; clicking hides it.
 */
using Quavarel;
using Quavarel.Extensions;
using UnityEngine;
using UnityEngine.UI;

public class TabEntry : KoBaseMonoBehaviour, IEventListener
{
    [Header("Appearance"), SerializeField]
    protected Image tabImage;
    [SerializeField]
    protected Sprite activeSprite;
    [SerializeField]
    protected Sprite inactiveSprite;
    
    [SerializeField]
    protected Text tabLabel;
    [SerializeField]
    protected Color activeLabelColor;
    [SerializeField]
    protected Color inactiveLabelColor;

    [SerializeField]
    protected GameObject notifier;

    [Header("Content"), SerializeField]
    protected GameObject content;

    protected ITabController controller;

    /// <summary>
    /// Selection is read from whether content is active in the hierarchy, so a selected tab under
    /// an inactive parent reads false.
    /// </summary>
    public bool IsSelected
    {
        get { return content.activeInHierarchy; }
        set
        {
            if (tabImage) tabImage.sprite = value ? activeSprite : inactiveSprite;
            if (tabLabel) tabLabel.color = value ? activeLabelColor : inactiveLabelColor;

            content.SetActive(value);
        }
    }

    public void Initialize(ITabController controller)
    {
        this.controller = controller;
    }

    public void OnClickTab()
    {
        this.controller.SetActiveTab(this);

        if (notifier)
        {
            notifier.SetActive(false);
        }
    }

    public void Notify()
    {
        if (notifier)
        {
            notifier.SetActive(true);
        }
    }
}
