/*
 * Shows one cat of the equip panel's list and lets the player pick it. Initialize or Start fills
 * the portrait, name and stars from Instance, which falls back to the first of the copies gathered
 * in Variations. A click passes that cat to the owning PanelEquipCat, and the neighbour steps ask
 * the same panel, which is found in the parents when Initialize did not give one.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Quavarel;

namespace Catastrophe
{
	/// <summary>
	/// A cat in the equip panel's list (with the other owned copies of it): shows its portrait, name and stars; clicking it
	/// equips the cat. It steps to its neighbours in the panel's list.
	/// </summary>
	public class EquipCatEntry : KoBaseMonoBehaviour, ICatIterator
	{
		[SerializeField]
		protected Image portrait;
		[SerializeField]
		protected Text nameLabel;
		[SerializeField]
		protected GameObject[] stars;
		[SerializeField]
		protected Button button;

		protected PanelEquipCat mController;
		protected CatInstance mInstance;
		protected List<CatInstance> mVariations = new List<CatInstance>();

		public CatInstance Instance
		{
			// Falls back to the first variation when no instance was set; null when there is
			// neither, in which case Refresh draws nothing and a click does nothing.
			get { return mInstance ?? (mVariations.Count > 0 ? mVariations[0] : null); }
		}

		public List<CatInstance> Variations
		{
			get { return mVariations; }
		}

		public ICatIterator Next
		{
			// The panel decides the neighbour; with no PanelEquipCat given or found above the
			// entry, there is none.
			get { return Controller != null ? Controller.GetNextCatEntry(this) : null; }
		}

		public ICatIterator Previous
		{
			get { return Controller != null ? Controller.GetPreviousCatEntry(this) : null; }
		}

		public ICatUI catUI
		{
			get { return null; }
		}

		PanelEquipCat Controller
		{
			// Searched for once in the parents and kept; Initialize sets it directly instead.
			get { return mController ?? (mController = GetComponentInParent<PanelEquipCat>()); }
		}

		public void Initialize(CatInstance catInstance, PanelEquipCat controller)
		{
			mInstance = catInstance;
			mController = controller;
			// Calling Initialize again with the same cat keeps a single copy of it in the list.
			if (!mVariations.Contains(catInstance))
			{
				mVariations.Add(catInstance);
			}
			Refresh();
		}

		protected override void Start()
		{
			base.Start();
			if (button != null)
			{
				button.onClick.AddListener(OnClick);
			}
			// Refresh runs here as well as in Initialize, so the entry is filled whichever of the
			// two comes last.
			Refresh();
		}

		void Refresh()
		{
			CatInstance cat = Instance;
			if (cat == null)
			{
				return;
			}
			if (portrait != null)
			{
				portrait.sprite = KoAssetLoader.LoadSpriteFromAtlas(cat.data.catPortraitAtlas, cat.data.portraitSpriteID);
			}
			if (nameLabel != null)
			{
				nameLabel.text = CatLocalizationManager.Get.Translate(cat.data.name);
			}
			for (int i = 0; stars != null && i < stars.Length; i++)
			{
				// Star i shows when i is below the boosted count: 3 boosted stars over 5 star
				// objects light the first three.
				stars[i].SetActive(i < cat.NumberOfBoostedStars);
			}
		}

		/// <summary>Equips the cat.</summary>
		public void OnClick()
		{
			if (Controller != null && Instance != null)
			{
				Controller.SelectCat(Instance);
			}
		}
	}
}
