/*
 * Shows one cat's card in a popup, setting up the name label and eject button. The card is built
 * on the first initialization and rebuilt in place on later ones. OnInitialize must run before
 * EjectCat does anything, since the card only exists after that. The popup closes itself on the
 * "cat_ejected" event or on CLOSE_CAT_CARD.
 */
using Quavarel;
using Quavarel.Managers;
using Quavarel.UI;
using UnityEngine;
using UnityEngine.UI;

namespace Catastrophe
{
	public class CatCardPopup : UIPopupBase, IEventListener
	{
		[SerializeField] private GameObject catCardPrefab;
		[SerializeField] private GameObject container;
		[SerializeField] private Text catName;
		[SerializeField] private GameObject ejectButton;

		public const string CLOSE_CAT_CARD = "closeCatCard";

		private CatUI ui;
		private CatInstance instance;
		private CatCard catCard;

		public override void OnInitialize(object[] args)
		{
			instance = (CatInstance)args[0];
			// args[1] is optional and is either a CatUI or an int priority. The priority defaults
			// to 3 and is only used when the card is first created, since RebuildCard takes no
			// priority.
			int priority = 3;
			if (args.Length > 1)
			{
				if(args[1] is CatUI)
				{
					// ui is kept between calls, so a later call without a CatUI passes the
					// previously stored one to the card.
					ui = (CatUI)args[1];
				}
				else
				{
					priority = (int)args[1];
				}
			}
			
			if (catCard != null)
			{
				catCard.RebuildCard(instance, ui);
			}
			else
			{
				GameObject go = Instantiate(catCardPrefab, Vector3.zero, Quaternion.identity, container.transform);
				catCard = go.GetComponent<CatCard>();
				RectTransform transform = go.GetComponent<RectTransform>();
				transform.anchoredPosition3D = Vector3.zero;
				catCard.Initialize(instance, ui, priority, instance.tickerSave != null ? instance.tickerSave.catSlot : CatSlotID.Null);
			}
			// Eject is offered only when the cat has a tickerSave, an ad is ready and the core
			// tutorial is complete.
			ejectButton.SetActive(instance.tickerSave != null && CatAds.Get.IsAdReady && CatDialogueManager.Get.IsCoreTutorialComplete);
			catName.text = CatLocalizationManager.Get.Translate(instance.data.name);
			KoEvents.RegisterEventListener("cat_ejected", this, AnimateAndClose);
			KoEvents.RegisterEventListener(CLOSE_CAT_CARD, this, AnimateAndClose);
		}

		public void EjectCat()
		{
			if (catCard)
			{
				catCard.EjectCat();
			}
		}
	}
}
