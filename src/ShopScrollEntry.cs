/*
 * A carousel of shop items shown as pages of a ScrollSnapRect, with one pip button per page.
 * AddEntry claims the item ID through the owning category and queues its data. BuildLayout
 * instantiates the queue once, and later additions are instantiated right away. Update moves to
 * the next page every timeToChange seconds unless the user is dragging. The "changed_pages" event
 * resets that timer and disables the current page's pip. RebuildLayout removes items that are no
 * longer available.
 */
using Quavarel;
using System.Collections.Generic;
using System.Collections;
using Quavarel.UI;
using UnityEngine;
using UnityEngine.UI;

public class ShopScrollEntry : KoBaseMonoBehaviour, IEventListener
{
    /// <summary>
    /// Index-aligned with buttons: items[j] and buttons[j] belong to the same page, and removals
    /// take both at j.
    /// </summary>
    protected List<ShopItemEntry> items = new List<ShopItemEntry>();
    /// <summary>
    /// Every accepted entry, including ones not yet instantiated. RebuildLayout does not remove
    /// data from it.
    /// </summary>
    protected List<ShopItemData> shopData = new List<ShopItemData>();
    protected List<ScrollSnapButton> buttons = new List<ScrollSnapButton>();

    [SerializeField]
    protected float space;

    [SerializeField]
    protected ScrollSnapRect rect;

    [SerializeField]
    protected GameObject buttonPrefab;

    protected PopupShop shop;
    protected ShopCategoryEntry category;

    private int index;

    private int currentIndex;

    [SerializeField]
    protected float timeToChange = 3;

    private float currentTime;

    public int Index { get; set; }
    public bool Inited { get; private set; }

    /// <summary>
    /// Listens for "changed_pages"; parameter 0 is the new page index, whose pip becomes
    /// non-interactable.
    /// </summary>
    public void Initialize(PopupShop manager, ShopCategoryEntry cate)
    {
        shop = manager;
        category = cate;

        KoEvents.RegisterEventListener("changed_pages", (IEventListener)this, (EventParamsInfo info) =>
        {
            currentIndex = info.GetParameter<int>(0);
            currentTime = timeToChange;

            for (int i = 0; i < buttons.Count; ++i)
            {
                buttons[i].GetComponent<Button>().interactable = (i != currentIndex);
            }
        });
    }

    /// <summary>
    /// Runs only once. It instantiates all queued data, applies the spacing, zeroes the page
    /// container's sizeDelta, shows the rect and disables the first pip because page 0 starts in
    /// view.
    /// </summary>
    public void BuildLayout()
    {
        if (!Inited)
        {
            for (int i = 0; i < shopData.Count; ++i)
            {
                CreateShopItem(shopData[i]);
            }

            rect.Offset = (int)space;
            rect.pageSelectionIcons.gameObject.GetComponent<RectTransform>().sizeDelta = new Vector2(0f, 0f);
            rect.gameObject.SetActive(true);

            if (buttons.Count > 0)
                buttons[0].GetComponent<Button>().interactable = false;
            currentTime = timeToChange;

            Inited = true;
        }
    }

    /// <summary>
    /// For each entry that is no longer available, destroys the matching page and pip and renumbers
    /// the remaining pips from 0. With no pages left, the carousel is hidden. Otherwise the rect is
    /// rebuilt one frame later.
    /// </summary>
    public void RebuildLayout()
    {
        bool changed = false;

        for (int i = 0; i < shopData.Count; i++)
        {
            if (!shopData[i].CalculateAvailability())
            {
                for (int j = 0; j < items.Count; ++j)
                {
                    if (items[j].Data == shopData[i])
                    {
                        GameObject objToDestroy = items[j].gameObject;
                        items.RemoveAt(j);
                        Destroy(objToDestroy);

                        objToDestroy = buttons[j].gameObject;
                        buttons.RemoveAt(j);
                        Destroy(objToDestroy);

                        for (int k = 0; k < buttons.Count; ++k)
                        {
                            buttons[k].Index = k;
                        }

                        changed = true;
                        currentTime = timeToChange;
                        break;
                    }
                }
            }
        }

        if (changed)
        {
            if (items.Count == 0)
            {
                gameObject.SetActive(false);
            }
            else
            {
                StartCoroutine(RebuildRect());
            }
        }
    }

    private void Update()
    {
        // Example: three items and timeToChange 3 show pages 1, 2, then wrap to 0, about three
        // seconds apart. With one item the timer does not run.
        if (isActiveAndEnabled && items.Count > 1 && !rect.IsDragging)
        {
            currentTime -= Time.deltaTime;

            if (currentTime <= 0)
            {
                currentIndex++;

                if (currentIndex > items.Count - 1)
                    currentIndex = 0;

                rect.GoToScreen(currentIndex);
                currentTime = timeToChange;
            }
        }
    }

    private IEnumerator RebuildRect()
    {
        yield return null;
        rect.Rebuild();
    }

    /// <summary>
    /// A duplicate ID is logged and ignored. Before BuildLayout the data is only queued.
    /// </summary>
    public void AddEntry(ShopItemData data)
    {
        if (category.AddSpawnID(data.id))
        {
            shopData.Add(data);

            if (Inited)
            {
                CreateShopItem(data);
                rect.Rebuild();
            }
        }
        else
        {
            KoLogger.LogError(string.Format("[ShopScrollEntry] AddEntry: Item with Id \"{0}\" already added", data.id));
        }
    }

    /// <summary>
    /// Sizes the page to its LayoutElement minWidth and this carousel's height, anchored at the
    /// centre. Its pip index is items.Count - 1, matching the page's position in items.
    /// </summary>
    private void CreateShopItem(ShopItemData itemData)
    {
        GameObject prefab = Resources.Load<GameObject>(itemData.prefabID);
        if (prefab)
        {
            GameObject obj = Instantiate(prefab, Vector3.zero, Quaternion.identity) as GameObject;
            obj.transform.SetParent(rect.pageSelectionIcons, false);

            float height = GetComponent<RectTransform>().sizeDelta.y;
            float width = obj.GetComponent<LayoutElement>().minWidth;
            RectTransform objRect = obj.GetComponent<RectTransform>();
            objRect.sizeDelta = new Vector2(width, height);
            objRect.anchorMax = new Vector2(0.5f, 0.5f);
            objRect.anchorMin = new Vector2(0.5f, 0.5f);

            ShopItemEntry entry = obj.GetComponent<ShopItemEntry>();
            items.Add(entry);

            GameObject buttonObj = Instantiate(buttonPrefab, Vector3.zero, Quaternion.identity) as GameObject;
            buttonObj.transform.SetParent(rect.pageSelectionPips, false);

            ScrollSnapButton button = buttonObj.GetComponent<ScrollSnapButton>();
            button.Index = items.Count - 1;
            button.rect = rect;

            buttons.Add(button);

            entry.Initialize(shop, itemData);
        }
        else
        {
            KoLogger.LogError(string.Format("[ShopScrollEntry] CreateShopItem: Unable to find prefab \"{0}\" for item \"{1}\"", itemData.prefabID, itemData.id));
        }
    }
}
