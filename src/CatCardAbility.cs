/*
 * Holds references to the text and image parts of one ability row.
 */
using UnityEngine;
using UnityEngine.UI;
using Quavarel;

public class CatCardAbility : KoBaseMonoBehaviour {
    public Text title;
    public Text abilityDesc;
    public Image bg;
    public Image icon;
}
