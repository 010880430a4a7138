/*
 * Fills one buff row. The buff modifier is formatted as a friendly number and substituted for the
 * Amount placeholder of the translated buff name, and the icon sprite is loaded by name from the
 * prestige powers atlas.
 */
using UnityEngine;
using Quavarel;
using Catastrophe;
using UnityEngine.UI;
using System.Collections.Generic;

public class BuffEntry : KoBaseMonoBehaviour, IEventListener
{
    [SerializeField]
    Image iconImage;
    [SerializeField]
    Text buffTitle;

    Dictionary<string, string> mReplacementTable;

    public void SetInformation(string buffName, double buffMod, string iconName)
    {
        mReplacementTable = new Dictionary<string, string>();
        mReplacementTable["Amount"] = MathTools.CreateFriendlyNumString(buffMod);
        buffTitle.text = CatLocalizationManager.Get.Translate(buffName, mReplacementTable);
        iconImage.sprite = Quavarel.KoAssetLoader.LoadSpriteFromAtlas("Art/UI Atlas/Prestige Powers", iconName);
    }
}
