/*
 * Fills a quest reward slot for a currency reward. It formats the amount into a number and a
 * scale, builds the translated label and the optional cost readout from one shared set of
 * placeholders, and picks the icon sprite for the currency type parsed from the reward's item.
 */
using Quavarel;
using Quavarel.UI;
using Quavarel.Managers;
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

namespace Catastrophe {
  public class QuestCurrencyEntry : QuestRewardEntry {
    [SerializeField] KoCostComponent readout;
    [SerializeField] Sprite softCurrencySprite;
    [SerializeField] Sprite hardCurrencySprite;
    [SerializeField] Sprite eventCurrencySprite;
    [SerializeField] Sprite mediaCurrencySprite;
    [SerializeField] Sprite prestigeCurrency;
    public override void InitializeWithIAwardable(IAwardable reward) {
      switch (StringTools.ParseEnum<RewardCategory>(reward.Category, null)) {
        case RewardCategory.Currency:
          string numString;
          string scale;
          FriendlyNum num = new FriendlyNum(false);
          // CreateString splits the quantity into a display number and a separate scale string,
          // which fill the amount and scale placeholders.
          num.CreateString(reward.Quantity, out numString, out scale);
          Dictionary<string, string> replacements = new Dictionary<string, string>();
          // The currency name key is the item in lowercase plus a suffix, so an item of "Soft"
          // looks up "soft_currency".
          replacements.Add("currency", KoLocalizationManager.Get.Translate(reward.Item.ToLower() + "_currency"));
          replacements.Add("amount", numString);
          replacements.Add("scale", scale);
          // currency readout
          if (readout) {
            // The readout uses the same replacement set as the label but a different template key.
            readout.SetCost(KoLocalizationManager.Get.Translate("main_panel_soft_currency", replacements), reward.Item, false);
          }
          // currency amount readout
          labelValue = KoLocalizationManager.Get.Translate("currency_text", replacements);
          //sprite
          if (image != null) {
            image.sprite = GetSpriteForCurrencyType(StringTools.ParseEnum<CurrencyType>(reward.Item, null));
          }
          break;
        default:
          break;
      }
      base.InitializeWithIAwardable(reward);
    }

    /// <summary>
    /// Maps each listed currency type to its serialized sprite. Any type not listed returns null.
    /// </summary>
    protected Sprite GetSpriteForCurrencyType(CurrencyType currencyType) {

      Sprite s = null;
      switch (currencyType) {
        case CurrencyType.Soft:
          s = softCurrencySprite;
          break;
        case CurrencyType.Hard:
          s = hardCurrencySprite;
          break;
        case CurrencyType.Event:
          s = eventCurrencySprite;
          break;
        case CurrencyType.AdCurrency:
          s = mediaCurrencySprite;
          break;
        case CurrencyType.Prestige:
          s = prestigeCurrency;
          break;
      }
      return s;
    }
  }
}
