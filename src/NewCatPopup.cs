/*
 * Shows a newly earned cat, taken from the first argument when it is a CatInstance and otherwise
 * from the reward manager's last awarded cat. When both the prefab and the container are assigned,
 * it creates a preview, refreshes it with the cat and saturates it. The title shows the translated
 * cat name in the cat's rarity colour.
 */
using UnityEngine;
using UnityEngine.UI;
using Quavarel;
using Quavarel.UI;
using Catastrophe;

/// <summary>
/// A popup that shows the newly earned cat.
/// </summary>
public class NewCatPopup : UIPopupBase
{
    [SerializeField]
    protected Transform catPreviewContainer;
    [SerializeField]
    protected GameObject catPreviewPrefab;
    [SerializeField]
    protected Text catTitleLabel;

    public CatInstance catInstance
    {
        get;
        protected set;
    }

    public override void OnInitialize(params object[] args)
    {
        base.OnInitialize(args);

        ShopCatPreview lPreview = null;

        if (args.Length > 0 && args[0] is CatInstance)
        {
            catInstance = args[0] as CatInstance;
        }
        else
        {
            catInstance = CatRewardManager.Get.lastAwardedCat;
        }

        if (catPreviewPrefab && catPreviewContainer)
        {
            GameObject lPreviewObject = GameObject.Instantiate(catPreviewPrefab);
            // Passing false keeps the prefab's local position and scale relative to the container
            // instead of its world placement.
            lPreviewObject.transform.SetParent(catPreviewContainer, false);

            lPreview = lPreviewObject.GetComponent<ShopCatPreview>();
            lPreview.Refresh(catInstance);
            lPreview.SaturateImages(true);
        }

        if (catTitleLabel)
        {
            catTitleLabel.text = CatLocalizationManager.Get.Translate(catInstance.data.name);
            catTitleLabel.color = catInstance.data.rarityColor;
        }
    }
}
