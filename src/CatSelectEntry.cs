/*
 * Represents one cat in the cat selection popup, showing its boosted stars and a selected or
 * unselected border. It also acts as a step in a cat iterator whose neighbours are looked up
 * through the owning popup. Clicking opens a full-screen cat card for this entry and waits for the
 * card to close; if the card reports a confirmation, it asks the owner to toggle the returned cat.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using Catastrophe;
using System.Collections.Generic;
using Quavarel;
using Quavarel.Managers;

public class CatSelectEntry : KoBaseMonoBehaviour, ICatIterator {

    [SerializeField]
    protected Image portrait;
    [SerializeField]
    protected Image border;
    [SerializeField]
    protected Sprite notSelectedBorder;
    [SerializeField]
    protected Sprite selectedBorder;
    [SerializeField]
    protected GameObject[] stars;

    protected PopupCatSelect owner;
    protected bool isSelected;

    public CatInstance Instance {
        get;
        protected set;
    }

    public ICatIterator Next {
        get {
            return owner.GetNextEntry(this);
        }
    }

    public ICatUI catUI {
        get;

        set;
    }

    public ICatIterator Previous {
        get {
            return owner.GetPreviousEntry(this);
        }
    }

    public List<CatInstance> Variations {
        get {
            return null;
        }
    }

    public bool IsSelected {
        get {
            return isSelected;
        }
        set {
            isSelected = value;
            border.sprite = isSelected ? selectedBorder : notSelectedBorder;
        }
    }

    /// <summary>
    /// Instance must be set before Refresh, which reads its star count; setting IsSelected
    /// afterward also sets the border sprite.
    /// </summary>
    public void Initialize(CatInstance catInstance, PopupCatSelect owner) {
        this.owner = owner;
        Instance = catInstance;
        Refresh();
        IsSelected = false;
    }

    public void Refresh() {
        // For example, with five star objects and two boosted stars, stars 0 and 1 are shown and
        // stars 2 to 4 are hidden.
        for (int i = 0; i < stars.Length; ++i) {
            stars[i].SetActive(i < Instance.NumberOfBoostedStars);
        }
    }

    public void OnClick() {
        StartCoroutine(ShowCatCard());
    }

    public IEnumerator ShowCatCard() {
        var catCardPrototype = KoSingletonManager<GlobalUI>.Get.FullscreenUI.GetPrototype("ui_popup_cat_card_panel_no_blur");
        var card = KoSingletonManager<GlobalUI>.Get.FullscreenUI.SpawnEntityType<CatCardEntry>(catCardPrototype, this, true);
        card.Entity.HideExtraPieces();
        card.Entity.TurnOffArrows(false);

        // Polls once per frame until the card is gone, after which its return values can be read:
        // slot 0 is a confirmation flag and slot 1 is the chosen cat.
        while (card.isAlive) {
            yield return new WaitForEndOfFrame();
        }

        if (card.Entity.GetReturnValue<bool>(0)) {
            var inst = card.Entity.GetReturnValue<CatInstance>(1);
            owner.ToggleCatEntry(inst);
        }
    }
}
