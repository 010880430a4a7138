/*
 * Edits a KoPurchaseItem through text fields and dropdowns: its ID, purchase type, analytics
 * context, one reward and one cost. Start waits until KoLoader has finished loading, then Refresh
 * fills the reward category dropdown from the RewardCategory enum names. The Data setter also
 * calls Refresh first, so the category options exist before a category is selected. Reading Data
 * builds a new item each time, so later edits do not change items returned earlier.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Catastrophe;
using Quavarel;
using Quavarel.Extensions;
using Quavarel.Managers;
using Quavarel.Store;
using Quavarel.Utils;
using UnityEngine;
using UnityEngine.UI;

public class PurchaseItemOverlayEntry : KoBaseMonoBehaviour, IOverlayEntry
{
    [SerializeField]
    protected InputField idInput;

    [SerializeField]
    protected Dropdown typeInput;

    [SerializeField]
    protected InputField contextInput;

    [SerializeField]
    protected Dropdown categoryInput;

    [SerializeField]
    protected InputField itemInput;

    [SerializeField]
    protected InputField valueInput;

    [SerializeField]
    protected InputField iapInput;

    [SerializeField]
    protected InputField costCurrencyInput;

    [SerializeField]
    protected InputField costAmountInput;

    protected List<string> _currencyTypes;

    /// <summary>
    /// Built from the CurrencyType enum names on first read, then the cached list is reused.
    /// </summary>
    protected List<string> CurrencyTypes
    {
        get
        {
            return _currencyTypes ?? (_currencyTypes = new List<string>(Enum.GetNames(typeof(CurrencyType))));
        }
    }

    /// <summary>
    /// Only the ID is required; the reward and cost fields may all be empty.
    /// </summary>
    public bool IsValid
    {
        get
        {
            bool isValid = true;

            isValid &= !string.IsNullOrEmpty(idInput.text);

            return isValid;
        }
    }

    public object Data
    {
        get
        {
            var item = new KoPurchaseItem();

            item.ID = idInput.text;
            item.PurchaseType = typeInput.GetValue();
            item.AnalyticsContext = contextInput.text;

            item.Rewards = new List<KoReward>();
            // A reward is added when either the item or the value text is set, and it takes its
            // category and context from the other controls. Otherwise Rewards stays an empty list.
            if (!string.IsNullOrEmpty(itemInput.text) || !string.IsNullOrEmpty(valueInput.text))
            {
                item.Rewards.Add(new KoReward()
                {
                    Category = categoryInput.GetValue(),
                    Item = itemInput.text,
                    Value = valueInput.text,
                    Context = contextInput.text
                });
            }

            item.UnmodifiedCost = new Cost();
            // Empty IAP text leaves iapID at whatever a new Cost holds.
            if (!string.IsNullOrEmpty(iapInput.text))
            {
                item.UnmodifiedCost.iapID = iapInput.text;
            }

            double amount;
            // A cost is stored only when a currency name is given and the amount parses as a
            // double. For example, currency "X" with amount "12.5" gives UnmodifiedCost["X"] =
            // 12.5, while amount "abc" drops the cost.
            if (!string.IsNullOrEmpty(costCurrencyInput.text) && double.TryParse(costAmountInput.text, out amount))
            {
                item.UnmodifiedCost[costCurrencyInput.text] = amount;
            }

            return item;
        }

        set
        {
            KoPurchaseItem item = value as KoPurchaseItem;

            if (item != null)
            {
                // Options must be loaded before categoryInput.SetValue can select a category.
                Refresh();

                idInput.text = item.ID;
                typeInput.SetValue(item.PurchaseType);
                contextInput.text = item.AnalyticsContext;

                // Only the first reward is shown; with no rewards, the reward fields keep their
                // previous text.
                if (item.Rewards.Count > 0)
                {
                    categoryInput.SetValue(item.Rewards[0].Category);
                    itemInput.text = item.Rewards[0].Item;
                    valueInput.text = item.Rewards[0].Value;
                }

                if (item.UnmodifiedCost != null)
                {
                    iapInput.text = item.UnmodifiedCost.iapID ?? string.Empty;
                    // Each currency overwrites the same two fields, so only the last pair
                    // enumerated stays visible.
                    item.UnmodifiedCost.Currencies.ForEach((key, amount) =>
                    {
                        costCurrencyInput.text = key;
                        costAmountInput.text = amount.ToString();
                    });
                }
            }
        }
    }

    protected override void Start()
    {
        base.Start();

        StartCoroutine(DelayStart());
    }

    public void Refresh()
    {
        var list = new List<UnityEngine.UI.Dropdown.OptionData>();

        string[] names = Enum.GetNames(typeof(RewardCategory));
        for (int i = 0; i < names.Length; i++)
        {
            list.Add(new Dropdown.OptionData(names[i]));
        }

        categoryInput.options = list;
    }

    protected IEnumerator DelayStart()
    {
        // The do-while waits at least one frame even if loading has already finished, then polls
        // once per frame.
        do
        {
            yield return new WaitForEndOfFrame();
        }
        while (KoLoader.Get.IsLoading);

        Refresh();
    }
}
