using System.Collections.Generic;
using Catastrophe;
using Quavarel.UI;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The blimp cat's catch (ui_popup_blimp_cat_video, spawned by <see cref="PanelPIR"/>): two rewards, each given as its
/// icon, its doubled description, its rarity and its plain (consolation) description. The player takes one as it is,
/// or watches a video for it. Returns: doubled, the index of the reward taken, the video watched to the end, a video tried.
/// </summary>
public class PopupBlimpCatVideo : UIPopupBase
{
    [SerializeField] protected Image[] icons;
    [SerializeField] protected Text[] descriptions;
    [SerializeField] protected Text[] rarities;
    [SerializeField] protected Text[] consolations;

    public override void OnInitialize(object[] args)
    {
        base.OnInitialize(args);

        for (int i = 0; i < 2 && args.Length >= 4 * (i + 1); ++i)
        {
            if (i < icons.Length) icons[i].sprite = args[4 * i] as Sprite;
            if (i < descriptions.Length) descriptions[i].text = args[4 * i + 1] as string;
            if (i < rarities.Length) rarities[i].text = args[4 * i + 2] as string;
            if (i < consolations.Length) consolations[i].text = args[4 * i + 3] as string;
        }
        Finish(false, 0, false, false);
    }

    /// <summary>Takes the reward as it is.</summary>
    public void OnClickTake(int index)
    {
        Finish(false, index, false, false);
        AnimateAndClose();
    }

    /// <summary>Watches a video for the reward: watched to the end, it is doubled.</summary>
    public void OnClickWatch(int index)
    {
        CatAds.Get.ShowAd(delegate(bool watched)
        {
            Finish(watched, index, watched, true);
            AnimateAndClose();
        }, GetType().Name);
    }

    protected void Finish(bool doubled, int index, bool watched, bool tried)
    {
        returnValues = new List<object> { doubled, index, watched, tried };
    }
}
