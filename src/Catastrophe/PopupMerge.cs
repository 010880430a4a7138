/*
 * Fills a merge preview popup from the CatabasePanel passed in: a star row, one entry per usage
 * count from CalcMerge, and a live model of the current cat under catAnchor. Entry 0 is styled
 * from the cat's rarity and type trait, and every later entry copies its sprites and colors, so
 * entry 0 must be set first, which the loop order ensures. The model is recreated on each
 * initialization, replacing any previous one, and released when the popup is destroyed. Merge
 * hands off to the panel and closes.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using Spine;
using Quavarel;
using Quavarel.Utils;
using Quavarel.UI;

namespace Catastrophe
{
	public class PopupMerge : UIPopupBase
	{
		[SerializeField] private mergeCatEntry[] mergeEntries;
		[SerializeField] private GameObject catAnchor;
		[SerializeField] private GameObject[] stars;
		[SerializeField] private Color textColor;
		CatabasePanel catabase;
		GameObject gObject;

		private const int tweakID_Card = 35;

		public override void OnInitialize(object[] args)
		{
			catabase = (CatabasePanel)args[0];
			int starId = (int)args[1];
			for (int i = 0; i < stars.Length; i++)
			{
				stars[i].SetActive( i < starId );
			}
			List<int> usage = catabase.CalcMerge();
			Sprite tempPortrait = KoAssetLoader.LoadSpriteFromAtlas(catabase.CurrentData.catPortraitAtlas, catabase.CurrentData.portraitSpriteID);
			for (int i = 0; i < mergeEntries.Length; i++)
			{
				// Entries past the end of the usage list are hidden and read "0"; if the list is
				// empty, even entry 0 gets no styling.
				if (usage.Count <= i)
				{
					mergeEntries[i].cat.SetActive(false);
					mergeEntries[i].useCount.text = "0";
				}
				else
				{
					mergeEntries[i].useCount.text = usage[i].ToString();
					if(usage[i] > 0)
					{
						// Zero counts keep whatever color the text already has.
						mergeEntries[i].useCount.color = textColor;
					}
					mergeEntries[i].cat.SetActive(usage[i] > 0);
					mergeEntries[i].outline.enabled = usage[i] > 0;
					mergeEntries[i].face.sprite = tempPortrait;

					if (i == 0)
					{
						CatabasePanel.ChangeBorder(catabase.CurrentData.defaultRarity, mergeEntries[i].border, true);
						CatabasePanel.ChangeBorder(catabase.CurrentData.defaultRarity, mergeEntries[i].bg, false);
						CatabasePanel.ChangeIcon(catabase.CurrentData.FindTypeTrait(), catabase.CurrentData.defaultRarity, mergeEntries[i].typeIcon);
					}
					else
					{
						mergeEntries[i].border.sprite = mergeEntries[0].border.sprite;
						mergeEntries[i].bg.sprite = mergeEntries[0].bg.sprite;
						mergeEntries[i].typeIcon.sprite = mergeEntries[0].typeIcon.sprite;
						mergeEntries[i].typeIcon.color = mergeEntries[0].typeIcon.color;
						mergeEntries[i].border.color = mergeEntries[0].border.color;
					}
				}
			}
			CreateCat();
		}

		private void CreateCat()
		{
			DestroyCat();
			gObject = Instantiate(CatPrefabLoader.Get.LoadPrefabDirect(catabase.CurrentData.actorID.ToString()), catAnchor.transform.position, Quaternion.identity);
			// A Vector3 built from two values leaves z at 0. Parenting with worldPositionStays
			// true keeps the model at the anchor's position.
			gObject.transform.localScale = new Vector3(catabase.CurrentData.catCardScale, catabase.CurrentData.catCardScale);
			gObject.transform.SetParent(catAnchor.transform, true);
			// Moves the model's mesh renderers to the Popups layer and loops its Idle animation,
			// both tagged with tweakID_Card.
			GOTweaker ConfettiTweaker = GOTweaker.ChangeLayerInSeconds(gObject, 0, "Popups", RenderedComponentType.MESH_RENDERER, tweakID_Card);
			ConfettiTweaker.TriggerAnimInSeconds(0, "Idle", true, null, null, 0, false, tweakID_Card);
		}

		private void DestroyCat()
		{
			if (gObject)
			{
				GOTweaker.ForgetAbout(gObject, false);
				Destroy(gObject);
				gObject = null;
				// Runs after the model is destroyed, so its assets can be unloaded if nothing else
				// references them.
				Resources.UnloadUnusedAssets();
			}
		}

		protected override void OnDestroy ()
		{
			DestroyCat();
			base.OnDestroy ();
		}

		public void Merge()
		{
			catabase.MergeClicked();
			Close();
		}
	}
}
