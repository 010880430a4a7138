/*
 * Shows one cat in the catabase grid and opens its card when tapped or when a selection event
 * names its cat. A CatEntry is assigned first; the IsSlot, IsOwned, IsCatUI and
 * SelectedFrameActive setters then switch badges, saturation, button tags and selection visuals,
 * reading player data from the PlayerInfo singleton. Every entry listens for SELECT_CATABASE_ENTRY
 * and opens its card only when the event's actor ID matches its own cat. ResetEntry turns the
 * visuals back to their defaults, clears the slot flag and destroys the dialogue tags that IsCatUI
 * added, so the object can be reused for another cat.
 */
using UnityEngine.UI;
using UnityEngine;
using System;
using System.Collections.Generic;

using Catastrophe;
using Quavarel;
using Quavarel.Extensions;
using Quavarel.UI;
using Quavarel.Managers;

namespace Catastrophe
{
/// <summary>
/// Display inputs for an entry, held in uiState.
/// </summary>
public class CatabaseEntryUIState
{
    public string catPortraitAtlas;
    public string portraitSpriteID;
    public CatRarity defaultRarity;
    public int stars;
    public bool saturate;
    public TickerSave instanceTickerSave;
    public bool starExclusive;
    public ActorTrait typeTrait;
}

public class CatabaseEntry : KoBaseMonoBehaviour, ICatIterator, IEventListener
{
    public const string SELECT_CATABASE_ENTRY = "selectCatabaseEntry";

    /// <summary>
    /// Marked NonSerialized, so Unity does not store it with the object and it is null until code
    /// assigns it.
    /// </summary>
    [NonSerialized]
    public CatabaseEntryUIState uiState;

    public Image iconBorder;
    public Image border;
    public Image icon;

    private ICatEntry data;
    public CatabasePanel catabase;
    [HideInInspector]
    public int proxyIndex;

    public GameObject notifier;

    public Image bg;

    public bool isSaturated = true;

    private bool isSlot;
    private bool isSelected;
    public bool isBattle;


    public ICatUI catUI { get; set; }

    public Image catRarityIcon;

    [SerializeField]
    private Image favoriteIconBG;
    [SerializeField]
    private Image favoriteIcon;
    [SerializeField]
    private Image combatIcon;
    [SerializeField]
    private GameObject glint;
    [SerializeField]
    private GameObject selectedFrame;

    [SerializeField]
    private GameObject[] darkMasks;

    [SerializeField]
    protected Button mainButton;

    public GameObject mergeNotifier;

    public GameObject rootObject;

	/// <summary>
	/// Acts only when the value changes. Selecting or deselecting also turns off every dark mask.
	/// </summary>
	public bool SelectedFrameActive 
		{
			set 
			{ 
				if(isSelected != value)
				{
					isSelected = value;
					selectedFrame.SetActive (value);
					SetDark(false);
				}
			}
		}

	/// <summary>
	/// Needs CatEntry to be set, since it reads the cat's actor ID through Instance.
	/// </summary>
	public bool isFavorite
    {
        get
        {
            return KoSingletonManager<PlayerInfo>.Get.favoriteCats.Contains(this.Instance.data.actorID);
        }
    }

    public List<UnityEngine.UI.Image> starImages = new List<UnityEngine.UI.Image>();

    public List<KoDialogueTag> disposableDialogueTags = new List<KoDialogueTag>();

	public ICatEntry CatEntry
	{
		get { return data; }
		set { data = value; }
	}

	/// <summary>
	/// Reads through data, so it needs CatEntry assigned before use.
	/// </summary>
	public CatInstance Instance
	{
		get { return data.Instance; }
	}

	public List<CatInstance> Variations { get; protected set; }

	public ICatIterator Next { get; set; }
	public ICatIterator Previous { get; set; }

	public bool ActiveNotifier 
    {
		 set { notifier.SetActive (value); }
    }

	protected override void Awake ()
	{
		base.Awake ();
		// Created in Awake, so Variations is an empty list rather than null from then on.
		Variations = new List<CatInstance> ();

        // Each entry registers separately, so one event reaches all live entries and each compares
        // the ID itself.
        KoEvents.RegisterEventListener(SELECT_CATABASE_ENTRY, this, SelectCatabaseEntry);
	}

    private void SelectCatabaseEntry(EventParamsInfo epi)
    {
        // Parameter 0 is the actor ID as text. Text that does not parse becomes ActorID.Null.
        ActorID actorID = Quavarel.KoTextTools.ParseEnum<ActorID>(epi.GetParameter<string>(0), ActorID.Null);

        // Entries without a cat ignore the event.
        if (this.data == null || this.data.Instance == null)
        {
            return;
        }

        if (this.data.Instance.data.actorID == actorID)
        {
            OpenCard();
        }
    }
    
    public void OpenCard()
    {
        CatSlotUpdate slot = null;
        // Without a catabase panel, opening a card does nothing.
        if (catabase != null)
        {
            slot = catabase.Slot;
            catabase.OpenCard(Instance, catUI, this);
        }
    }

	public bool IsCatUI
	{
		set
		{
            // The combat badge shows when the instance has a tickerSave, and the favourite
            // background shows when the cat is in the player's favourites.
            this.combatIcon.gameObject.SetActive(this.Instance.tickerSave != null);

            this.favoriteIconBG.gameObject.SetActive(KoSingletonManager<PlayerInfo>.Get.favoriteCats.Contains(this.Instance.data.actorID));
		    
            UnityEngine.Color32 color = this.Instance.data.rarityColor;

		    this.combatIcon.color = color;
            this.favoriteIcon.color = color;
            this.favoriteIconBG.color = color;

			// This must run after the combat icon is set above, because it reads activeSelf. The
			// glint only appears for a recent summon that is not in combat.
			this.glint.SetActive(this.Instance.WasRecentlySummoned && !this.combatIcon.gameObject.activeSelf);
            
            // Only true adds a tag. Each dialogue tag is recorded in disposableDialogueTags so
            // that ResetEntry can destroy it.
            if (value)
            {
                this.mainButton.tag = "CatabaseCat";
                KoDialogueTag dialogueTag = this.mainButton.gameObject.AddDialogueTag("Catabase" + this.CatEntry.Instance.data.actorID.ToString());
                this.disposableDialogueTags.Add(dialogueTag);
            }
		}
	}

	public bool IsSlot
	{
        get { return isSlot; }
	    set { isSlot = value; }
	}

	public bool IsOwned
	{
		set
		{

            // This reads isSlot, so set IsSlot before IsOwned. For an unowned slot, the icon
            // border is hidden.
            if(!value && isSlot)
			   this.iconBorder.gameObject.SetActive(false);

			// For an owned slot, the icon is hidden, a transparent border is shown and all sprites
			// are saturated.
			if (isSlot && value)
			{
                this.icon.gameObject.SetActive(false);
                this.iconBorder.color = new UnityEngine.Color(0f, 0f, 0f, 0f);
                this.iconBorder.gameObject.SetActive(true);
                KoImageTools.SaturateSprite(this.icon, true, true);
                KoImageTools.SaturateSprite(this.border, true, true);
                KoImageTools.SaturateSprite(this.iconBorder, true, true);
                if(this.bg != null)
                {
                    KoImageTools.SaturateSprite(this.bg, true, true);
                }
            }

		    // Any unowned entry is retagged as a slot, whatever tag it had before.
		    if (value == false)
			   this.mainButton.tag = "CatabaseSlot";
		}
	}

    /// <summary>
    /// Whether the player has not yet seen this cat
    /// </summary>
    public bool catIsNew ()
    {
        // A cat counts as new until its actor ID is in the player's seenCats.
        if (KoSingletonManager<PlayerInfo>.Get.seenCats.Contains(data.Instance.data.actorID) == true)
        {
            return false;
        }
        else
        {
            return true;            
        }
    }

    private void SetDark(bool dark)
    {
		for(int index = 0; index < darkMasks.Length; ++index)
			darkMasks[index].SetActive(dark);
    }

    public void ResetEntry()
    {
        KoImageTools.SaturateSprite(this.icon, true, true);
        KoImageTools.SaturateSprite(this.border, true, true);
        KoImageTools.SaturateSprite(this.iconBorder, true, true);
        if (this.bg != null)
        {
            KoImageTools.SaturateSprite(this.bg, true, true);
        }

        // Brings back the opaque white border and the icon, both of which the owned-slot path
        // hides.
        this.iconBorder.gameObject.SetActive(true);
        this.iconBorder.color = new UnityEngine.Color(1f, 1f, 1f, 1f);
        this.icon.gameObject.SetActive(true);

        if (catRarityIcon != null)
        {
            catRarityIcon.gameObject.SetActive(false);
        }

        this.isSlot = false;
        this.combatIcon.gameObject.SetActive(false);
        this.glint.SetActive(false);
        this.selectedFrame.SetActive(false);
        this.favoriteIconBG.gameObject.SetActive(false);
        SetDark(false);

        if (mergeNotifier != null)
        {
            mergeNotifier.SetActive(false);
        }

        // Removes the tag set by IsCatUI or IsOwned.
        mainButton.tag = "Untagged";

        for (int disposableDialogueTagCounter = 0; disposableDialogueTagCounter < this.disposableDialogueTags.Count; ++disposableDialogueTagCounter)
        {
            // Destroy removes only the tag components, not their GameObjects. The list is cleared
            // afterwards so the same tags are not destroyed again on the next reset.
            Destroy(this.disposableDialogueTags[disposableDialogueTagCounter]);
        }

        this.disposableDialogueTags.Clear();
    }

    public static bool debugBlurCatabase = false;
}
}
