/*
 * CatDialogueBox holds inspector references and localization keys, and both of its static Show
 * entry points throw NotSupportedException. CatSelectPanel lists the cats in the inventory that
 * pass a collar restriction, keeps one chosen cat, and on confirm takes that cat out of the
 * inventory and hands it back to a previous dialog. SetPreviousDialog supplies that dialog, which
 * is then closed with animation on confirm or recovered on cancel. Activate(true) rebuilds the
 * list each time the panel is shown.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

using Quavarel;
using Quavarel.UI;
using Quavarel.Managers;
using Catastrophe;

namespace Catastrophe
{
	/// <summary>
	/// Only fields, constants and two obsolete entry points are declared here, so nothing opens
	/// this box.
	/// </summary>
	public class CatDialogueBox : UIPopupBase, IEventListener
	{
		public const string DIALOGUE_EVENT_ROLL_GACHA = "dialogueEventRollGacha";

		public Text title;
		public GameObject sprite;
		public GameObject panel;
		public Button gachaButton;
		public Button okayButton;
		public Button openInventoryButton;
		public Button ReRollButton;
		public Text instructions;

		public Transform boxTransform;

		public Transform starSpawnPoint;
		public GameObject[] stars;
		public GameObject[] hollowStars;
		public GameObject[] catGrid;

		public GameObject starPrefab;

		[SerializeField]
		protected CostComponent singlePurchaseButton;
		[SerializeField]
		protected CostComponent multiplePurchaseButton;

		[SerializeField]
		protected Text maxPurchaseButton;

		[SerializeField]
		protected Image maxPurchaseIcon;


		protected LandingPopup owner;

		protected LandingData landingData;

		private const float cLifeDurationOfGeneralBox = 3.0f;

		protected UIHandle processingHandle;

		protected Button activeButton;

		public const string TIME_REMAINING_LOC = "shop_time_remaining_label";
		public const string PROCESSING_LOC = "shop_processing";
		public const string SUCCESSFUL_LOC = "shop_successful";
		public const string FAILED_LOC = "shop_failed";
		public const string TITLE_LOC = "shop_result";
		private const string GATCHA_GIFT = "Gift";

		public const string RE_ROLL_CAT = "re_roll_cat";

		public const string HARD_CURRENCY_LOC = "main_panel_hard_currency";
		public const string HARD_CURRENCY_REPLACEMENT_AMOUNT = "amount";
		public const string HARD_CURRENCY_REPLACEMENT_SCALE = "scale";

		private const string GET = "inventory_get";

		protected UIHandle waitHandle;

		public SummonEntryScreen storeRoot;
		public GameObject animRoot;
		public GameObject adReroll;
		public GameObject diamondReroll;


		public Text rerollDiamondText;

		public Image rerollButtonDiamond;
		public Image rerollButtonTV;

		public UnityEngine.Color32 activeColor = Color.white;
		public UnityEngine.Color32 inactiveColor = Color.grey;

		public Button[] scaleButtons;
		public Text[] scaleButtonTexts;


		/// <summary>
		/// Whatever the arguments, calling this throws at once and shows nothing.
		/// </summary>
		[System.Obsolete]
		public static void Show (	IGlobalUI globalUI,
									IGame game,
									KoReward? reward,
									string titleStr,
									GachaStyle gachaStyle,
									bool allowInventoryOption,
									bool boxOpensLandingPage,
									DialogAcceptCallbackFunc dialogAcceptCallback,
									bool closeSimilar = false,
									bool portal = false,
									CatRarity minRarity = CatRarity.Common)
		{
			throw new NotSupportedException("CatDialogueBox is no longer supported");
		}


		/// <summary>
		/// The batch variant takes an array of rewards and also throws at once.
		/// </summary>
		[System.Obsolete]
		public static void Show10 ( IGlobalUI globalUI,
									IGame game,
									KoReward?[] rewards,
									string titleStr,
									GachaStyle gachaStyle,
									bool allowInventoryOption,
									bool boxOpensLandingPage,
									DialogAcceptCallbackFunc dialogAcceptCallback)
		{
			throw new NotSupportedException("CatDialogueBox is no longer supported");
		}
	}

	/// <summary>
	/// Receives its selection through SetCat from the spawned CatLockInEntry rows, which get a
	/// back-reference to this panel in CreateEntry.
	/// </summary>
	public class CatSelectPanel : UIPopupBase, ICatSelect
	{
		private const string ICON_PATH = "Art/CatSprite(NotAnim)/";

		public GameObject prefab;
		public GameObject container;
		public Text okayText;

		/// <summary>
		/// Becomes true once SetUpPanel finds at least one cat, and false after Close or when the
		/// list is empty.
		/// </summary>
		private bool showing = false;

		private List<CatLockInEntry> entries = new List<CatLockInEntry>();

		/// <summary>
		/// Holds at most one cat, because SetCat clears the list before adding.
		/// </summary>
		private List<ICatEntry> lockIns = new List<ICatEntry>();

		private IDialog previousDialog = null;

		private bool canceled = false;

		public override void OnInitialize (object[] args)
		{
			base.OnInitialize (args);
			
			// Both animations are cleared, so the popup opens and closes with no transition set.
			inAnimation = outAnimation = null;
		}

		public void SetPreviousDialog(IDialog previousDialog) {
			this.previousDialog = previousDialog;
		}

		public void Activate(bool enable){
			// Only the first child is toggled here; SetUpPanel separately hides or shows the root
			// object depending on whether any cats exist.
			transform.GetChild(0).gameObject.SetActive(enable);
			
			if (enable)
				SetUpPanel ();
		}

		private void CreateEntry(ICatEntry catEntry) {
			GameObject selection = GameObject.Instantiate (prefab) as GameObject;
			selection.transform.SetParent (container.transform);
			// SetParent keeps the world transform by default, so scale and depth are reset
			// afterwards. Without this the row would inherit a distorted size or z offset from the
			// container.
			selection.transform.localScale = new Vector3 (1.0f, 1.0f, 1.0f);

			CatLockInEntry entry = selection.GetComponent<CatLockInEntry> ();
			entry.Data = catEntry;
			entry.panel = this;

			// The icon is loaded from Resources by joining the folder prefix with the cat's
			// fullSpriteID.
			entry.icon.sprite = Resources.Load (ICON_PATH + catEntry.Instance.data.fullSpriteID, typeof(Sprite)) as Sprite;

			entries.Add (entry);

			selection.transform.localPosition = new Vector3 (selection.transform.localPosition.x, selection.transform.localPosition.y, 0.0f);
		}

		public void SetUpPanel() {
			showing = true;

			int i = 0;
			// The index is never advanced, so each pass removes and destroys element 0 until the
			// list is empty.
			while (i < entries.Count) {
				GameObject obj = entries [i].gameObject;

				entries.RemoveAt (i);
				GameObject.Destroy (obj);
			}

			lockIns.Clear ();

			// The true argument is passed to the collar restriction, and every cat it returns
			// becomes one row.
			List<CatInstance> catInstances = CatInventoryManager.Get.GetItemsOfType<CatInstance> (new CatInventoryManager.CatCollarRestriction (true));

			for(i=0;i<catInstances.Count;i++) {
				CreateEntry (catInstances [i]);
			}

			// With no qualifying cats, the whole panel hides itself and reports that it is not
			// showing.
			if (entries.Count <= 0) {
				showing = false;
				transform.gameObject.SetActive (false);
			} else {
				transform.gameObject.SetActive (true);
				showing = true;
			}
		}

		public bool Showing {
			get { return showing; }
		}

		public void SetCat( ICatEntry cat ) {
			lockIns.Clear ();
			lockIns.Add (cat);

			if (okayText != null) {
				okayText.text = "Select Cat";
				// The Button is found on the parent of okayText, and it is enabled as soon as a
				// cat is chosen.
				okayText.transform.parent.GetComponent<Button> ().interactable = true;
			}
		}

		public void ClickCancel() {
			Close (true);
		}

		public void ClickOkay() {
			// With a chosen cat, the panel removes it from the inventory, stores it as the
			// previous dialog's return value and closes as confirmed. With none chosen, it closes
			// as canceled.
			bool noneSelected = lockIns.Count <= 0;

			if(!noneSelected) {
				ICatEntry cat = lockIns [0];
				cat.RemoveFromInventory ();

				previousDialog.SetReturnValue (cat);
			}

			Close( noneSelected );
		}

		public void Close(bool willCancel) {
			// Canceled keeps this value after closing, so the caller can tell a confirm from a
			// cancel.
			canceled = willCancel;

			showing = false;
			Activate (false);

			if (previousDialog != null) {
				if (!willCancel) {
					// On confirm, the previous dialog closes too. On cancel it is recovered, so
					// the user goes back to it.
					previousDialog.AnimateAndClose ();
				} else {
					previousDialog.RecoverClose ();
				}
			}

			AnimateAndClose ();
		}

		public bool Canceled {
			get { return canceled; }
		}
	}
}
