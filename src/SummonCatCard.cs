/*
 * Fills a cat info card with the localized name, description, ability text, level cap, damage
 * stats and class icon. There are two entry paths. OnInitialize works from a cat entry passed in
 * args and reads the live instance's buff, ability duration and boosted stars. SpawnCard works
 * from static CatData and an explicit star count, and uses the buffs before modifications.
 * SpawnCard also sets the rarity colors, star visibility and the merge icon. Both paths end in
 * DamageTextChange for the stat lines and in the same trait check that picks the class icon and
 * label.
 */
using Catastrophe;
using Quavarel;
using Quavarel.Managers;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class SummonCatCard : PopupCatInfoCard
{
    /// <summary>
    /// Each number formatter is kept for the lifetime of the card and reused on every
    /// DamageTextChange call: one for final damage, one for base damage and one for crit damage.
    /// </summary>
    private Catastrophe.FriendlyNum mDamageText = new Catastrophe.FriendlyNum(false);
    private Catastrophe.FriendlyNum mBaseDamageText = new Catastrophe.FriendlyNum(false);
    private Catastrophe.FriendlyNum mCritText = new Catastrophe.FriendlyNum(false);

    public override void OnInitialize(object[] args)
    {
        // catEntry, which is read from here on, is not assigned in this class, so the base
        // initialization has to run first.
        base.OnInitialize(args);

        catName.text = CatLocalizationManager.Get.Translate(catEntry.Instance.data.name);
        // The translated name is passed as "target", so a description can refer to the cat by its
        // localized name.
        var numberReplacementTable = new Dictionary<string, string>()
        {
            { "target", catName.text }
        };

        catDescription.text = CatLocalizationManager.Get.Translate(catEntry.Instance.data.desc, numberReplacementTable);
        levelMax.text = CatLocalizationManager.Get.Translate("ui_card_level_max", new Dictionary<string, string>()
        {
            { "amount", catEntry.Instance.MaxLevel.ToString() }
        });

        // Fetch the buff values and stuff for the ability text
        double buffAmount = this.catEntry.Instance.ModifiedBuffValue;
        // The duration stays 0 unless the active buff is an AbilityData, so descriptions of other
        // buffs get "0" for the duration.
        double duration = 0;
        if (this.catEntry.Instance.ActiveBuff is AbilityData)
        {
            AbilityInstance inst = KoSingletonManager<Catastrophe.PlayerInfo>.Get.GetAbilityInstanceForCat(this.catEntry.Instance);
            // When the player has no instance for this cat's ability, a new one is built from the
            // ability data with 0 as its second argument. This lets Duration still be read, and a
            // warning is logged.
            if (inst == null)
            {
                inst = new AbilityInstance(this.catEntry.Instance.ActiveBuff as AbilityData, 0);
                UnityEngine.Debug.LogWarningFormat("[SummonCatCard] Could not find the ability instance for cat \"{0}\" ability \"{1}\"", this.catEntry.Instance.data.actorID, inst.data.id);
            }
            duration = inst.Duration;
        }

        // "N0" rounds to a whole number, so a duration of 12.4 shows as "12".
        Dictionary<string, string> replacements = new Dictionary<string, string> { { "duration", duration.ToString("N0") } };
        // The amount keys for the buff value are added into the same dictionary by reference, next
        // to "duration".
        CatLocalizationManager.AddAmountReplacements(buffAmount, ref replacements);
        abilityDesc.text = CatLocalizationManager.Get.Translate(catEntry.Instance.data.catBuffDesc, replacements);
        // The stat lines use args[0] cast to ICatEntry, together with the entry's boosted star
        // count. If args[0] is not an ICatEntry, the as-cast yields null and this line throws.
        DamageTextChange((args[0] as Catastrophe.ICatEntry).Instance.data, catEntry.NumberOfBoostedStars);

        // Handle Variable Elements
        if (catEntry.Instance.data.traits.Contains(ActorTrait.Type_Assault))
        {
            // The traits are checked in the order Assault, Economy, Support, so a cat with more
            // than one class trait shows the first match. With none of them, an error is logged
            // and the icon and label keep their previous content.
            classIcon.sprite = KoAssetLoader.LoadSpriteFromAtlas("Art/UI Atlas/ui_atlas_main", KoSingletonManager<StaticVariables>.Get.GetString("cardClassAssault"));
            classText.text = CatLocalizationManager.Get.Translate("ui_prestige_assault");
        }
        else if (catEntry.Instance.data.traits.Contains(ActorTrait.Type_Economy))
        {
            classIcon.sprite = KoAssetLoader.LoadSpriteFromAtlas("Art/UI Atlas/ui_atlas_main", KoSingletonManager<StaticVariables>.Get.GetString("cardClassEcon"));
            classText.text = CatLocalizationManager.Get.Translate("ui_prestige_economy");
        }
        else if (catEntry.Instance.data.traits.Contains(ActorTrait.Type_Support))
        {
            classIcon.sprite = KoAssetLoader.LoadSpriteFromAtlas("Art/UI Atlas/ui_atlas_main", KoSingletonManager<StaticVariables>.Get.GetString("cardClassMedic"));
            classText.text = CatLocalizationManager.Get.Translate("ui_prestige_support");
        }
        else
        {
            Debug.LogError("no valid class trait found");
        }
    }

    public void SpawnCard(CatData cat, int catStars)
    {
        // Unlike OnInitialize, this path needs no catEntry for the text fields. It works only from
        // the given data and star count.
        catName.text = CatLocalizationManager.Get.Translate(cat.name);
        var numberReplacementTable = new Dictionary<string, string>()
        {
            { "target", catName.text }
        };

        // catDescription, loreContainer and fusableIcon are null-checked, so card prefabs without
        // these parts still work. catName, abilityDesc, levelMax and the rarity fields are used
        // without a check.
        if (catDescription != null)
        {
            catDescription.text = CatLocalizationManager.Get.Translate(cat.desc, numberReplacementTable);
        }

        if (loreContainer != null)
        {
            loreContainer.SetActive(false);
        }

        // Counts the owned cats that match both the actor ID and the exact star count.
        int catCount = CatInventoryManager.Get.GetItemCount(
            new CatInventoryManager.CatStarRestriction(catStars),
            new CatInventoryManager.CatIDRestriction(cat.actorID)
        );

        // For example, with minCatMergeAmount 3 and three owned copies at this star count, the
        // fusable icon is shown. With two copies it is hidden.
        bool allowMerge = (catCount >= KoSingletonManager<StaticVariables>.Get.GetInt("minCatMergeAmount"));
        if (fusableIcon != null)
        {
            fusableIcon.SetActive(allowMerge);
        }

        for (int index = 0; index < stars.Length; index++)
        {
            Color color = stars[index].color;
            // Only alpha is changed, so each star keeps its color. For example, with catStars 2
            // and five star images, the first two are opaque and the rest are transparent.
            color.a = (index < catStars) ? 1.0f : 0.0f;
            stars[index].color = color;
        }

        BuffArguments args = new BuffArguments()
        {
            stars = catStars,
            isAlive = true,
            isInCombat = false,
            isInInventory = true
        };

        // The first buff in the list provides the ability duration and the unindexed amount keys.
        // An empty buff list throws here.
        var buffData = cat.GetCatBuffsBeforeModifications(args)[0].Buff;
        var buffValue = cat.GetCatBuffsBeforeModifications(args)[0].GetBuffValueByStars(catStars);

        double duration = 0;
        if (buffData is AbilityData)
        {
            var ability = buffData as AbilityData;
            // The duration comes from the ability data's effectDuration, not from a player ability
            // instance as in OnInitialize.
            duration = ability.effectDuration;
        }

        Dictionary<string, string> replacements = new Dictionary<string, string> { { "duration", duration.ToString("N0") } };
        var buffs = cat.GetCatBuffsBeforeModifications(args);
        // Each buff gets keys with its index. For i = 0 these are buff0Amount, absBuff0Amount,
        // buff0CompAmount and absBuff0CompAmount, so a description can show every buff of a
        // multi-buff cat.
        for (int i = 0; i < buffs.Count; i++)
        {
            var buff = buffs[i];
            var buffVal = buff.GetBuffValueByStars(catStars);
            CatLocalizationManager.AddAmountReplacements(buffVal, ref replacements,
                string.Format("buff{0}Amount", i),
                string.Format("absBuff{0}Amount", i),
                string.Format("buff{0}CompAmount", i),
                string.Format("absBuff{0}CompAmount", i),
                false);
        }
        // The plain amount keys are added last, from the first buff's value.
        CatLocalizationManager.AddAmountReplacements(buffValue, ref replacements);
        abilityDesc.text = CatLocalizationManager.Get.Translate(cat.catBuffDesc, replacements);

        levelMax.text = CatLocalizationManager.Get.Translate("ui_card_level_max", new Dictionary<string, string>()
        {
            { "amount", cat.maxLevelForStar[catStars - 1].ToString() }
        });

        // Epic uses heroicColor. Legendary is the only rarity with white rarity text; the others
        // use black.
        switch (cat.defaultRarity)
        {
            case CatRarity.Common:
                catName.color = commonColor;
                rarityText.color = Color.black;
                rarity.color = commonColor;
                rarityText.text = CatLocalizationManager.Get.Translate("rarity_common");
                break;
            case CatRarity.Uncommon:
                catName.color = uncommonColor;
                rarity.color = uncommonColor;
                rarityText.color = Color.black;
                rarityText.text = CatLocalizationManager.Get.Translate("rarity_uncommon");
                break;
            case CatRarity.Rare:
                catName.color = rareColor;
                rarity.color = rareColor;
                rarityText.color = Color.black;
                rarityText.text = CatLocalizationManager.Get.Translate("rarity_rare");
                break;
            case CatRarity.Epic:
                catName.color = heroicColor;
                rarity.color = heroicColor;
                rarityText.color = Color.black;
                rarityText.text = CatLocalizationManager.Get.Translate("rarity_epic");
                break;
            case CatRarity.Legendary:
                catName.color = legendaryColor;
                rarity.color = legendaryColor;
                rarityText.color = Color.white;
                rarityText.text = CatLocalizationManager.Get.Translate("rarity_legendary");
                break;
            default:
                Debug.LogError("incorrect number of stars assigned: " + this.catEntry.Instance.NumberOfBoostedStars);
                break;
        }

        // This receives the raw star count. DamageTextChange raises it to at least 1.
        DamageTextChange(cat, catStars);

        if (cat.traits.Contains(ActorTrait.Type_Assault))
        {
            classIcon.sprite = KoAssetLoader.LoadSpriteFromAtlas("Art/UI Atlas/ui_atlas_main", KoSingletonManager<StaticVariables>.Get.GetString("cardClassAssault"));
            classText.text = CatLocalizationManager.Get.Translate("ui_prestige_assault");
        }
        else if (cat.traits.Contains(ActorTrait.Type_Economy))
        {
            classIcon.sprite = KoAssetLoader.LoadSpriteFromAtlas("Art/UI Atlas/ui_atlas_main", KoSingletonManager<StaticVariables>.Get.GetString("cardClassEcon"));
            classText.text = CatLocalizationManager.Get.Translate("ui_prestige_economy");
        }
        else if (cat.traits.Contains(ActorTrait.Type_Support))
        {
            classIcon.sprite = KoAssetLoader.LoadSpriteFromAtlas("Art/UI Atlas/ui_atlas_main", KoSingletonManager<StaticVariables>.Get.GetString("cardClassMedic"));
            classText.text = CatLocalizationManager.Get.Translate("ui_prestige_support");
        }
        else
        {
            Debug.LogError("no valid class trait found");
        }
    }

    /// <summary>
    /// Update the UI text boxes
    /// </summary>
    private void DamageTextChange(CatData cat, int stars)
    {
        // A star count of 0 or less is treated as 1, so InitialNormalDamage always gets a star
        // value of 1 or more.
        int starValue = Mathf.Max(stars, 1);
        float baseDamage = cat.InitialNormalDamage(starValue);

        // The base damage is passed through a Modifier built from Modifier.Identity() with the
        // damage as its Flat term, and the modifier's Result replaces baseDamage.
        Modifier damageMultiplierModifier = Modifier.Identity();
        damageMultiplierModifier.Flat = baseDamage;
        baseDamage = (float)damageMultiplierModifier.Result;

        Modifier critMultiplierModifier = Modifier.Identity();
        // The final damage is the base damage times the cat's damage multiplier. For example, base
        // 10 with a multiplier of 1.5 gives 15.
        float finalDamage = baseDamage * (float)cat.damageMultiplier;

        critMultiplierModifier = Modifier.Identity();
        // Crit damage is the base damage times the Result of a modifier whose Flat term is
        // critMultiplier. That product is then passed once more through the same modifier as its
        // Flat term.
        critMultiplierModifier.Flat = cat.critMultiplier;
        
        float critDamage = baseDamage * (float)critMultiplierModifier.Result;

        critMultiplierModifier.Flat = critDamage;
        critDamage = (float)critMultiplierModifier.Result;

        // Each stat text is optional and is only written when its field is set.
        if (attackDamageText != null)
        {
            attackDamageText.text = mDamageText.CreateString(finalDamage);
        }

        if (attackBaseDamageText != null)
        {
            attackBaseDamageText.text = mBaseDamageText.CreateString(baseDamage);
        }

        if (attackModText != null)
        {
            // The modifier variables are reused as scratch values for the displayed stats. Here
            // the damage multiplier is shown with "f2", so 1.5 shows as "1.50".
            damageMultiplierModifier = Modifier.Identity();
            damageMultiplierModifier.Flat = cat.damageMultiplier;
            attackModText.text = damageMultiplierModifier.Result.ToString("f2");
        }

        if (attackSpeedText != null)
        {
            critMultiplierModifier = Modifier.Identity();
            // The attack delay goes through a fresh identity modifier and into the attack timer
            // text with "n2".
            critMultiplierModifier.Flat = cat.attackDelay;
            attackSpeedText.text = CatLocalizationManager.Get.Translate(UI_CARD_ATTACK_TIMER, new Dictionary<string, string>()
            {
                { "time", critMultiplierModifier.Result.ToString("n2") }
            });
        }

        if (attackCritText != null)
        {
            attackCritText.text = mCritText.CreateString(critDamage);
        }

        if (attackCritModText != null)
        {
            if (baseDamage == 0)
            {
                baseDamage = critDamage;
                Debug.LogError("base damage of cat is 0");
            }

            // The crit multiplier shown comes from a fresh modifier on critMultiplier, independent
            // of the critDamage computed above.
            critMultiplierModifier = Modifier.Identity();
            critMultiplierModifier.Flat = cat.critMultiplier;
            attackCritModText.text = critMultiplierModifier.Result.ToString("n2");
        }

        if (attackCritSpeedText != null)
        {
            critMultiplierModifier = Modifier.Identity();
            // The crit time is formatted the same way as the attack delay, through the same timer
            // text key.
            critMultiplierModifier.Flat = cat.CritTime;
            attackCritSpeedText.text = CatLocalizationManager.Get.Translate(UI_CARD_ATTACK_TIMER, new Dictionary<string, string>()
            {
                { "time", critMultiplierModifier.Result.ToString("n2") }
            });
        }
    }
}
