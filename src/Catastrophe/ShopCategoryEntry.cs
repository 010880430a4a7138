/*
 * Builds and keeps up one shop category's UI. SetData stores the shop manager and the category,
 * sets the header, and then calls Refresh. Refresh shows or hides the entries it has already built
 * according to their availability. It then creates entries for items that have newly become
 * available, adding row objects as needed, and records each item id so that no item is built
 * twice. After that it asks every row to construct itself and hides the whole category when no
 * entry is active. Built entries stay in the list even when they are hidden.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Quavarel;
using Quavarel.Managers;

namespace Catastrophe
{
	public class ShopCategoryEntry : KoBaseMonoBehaviour
	{
		[SerializeField]	[Header("Header")]	
		protected			Text			titleLabel;
		[SerializeField]	
		protected			GameObject		headerRoot;
		[SerializeField]	[Header("General")]	
		protected			GameObject		rowPrefab;
		[SerializeField]	
		protected			Transform		rowContainer;

		private							    IShopManager		manager;
		private				List<ShopRowEntry>			rows = new List<ShopRowEntry>();
		private				List<ShopItemEntry>			entries = new List<ShopItemEntry>();
		/// <summary>
		/// Holds the ids of items whose entry was built; later Refresh calls skip these ids so each
		/// item gets at most one tracked entry.
		/// </summary>
		private				HashSet<string>		        createdEntries = new HashSet<string>();

		public ShopCategoryData categoryData { get; private set; }

		public List<ShopItemEntry> Entries { get { return entries; } }

		public void SetData( IShopManager shop, ShopCategoryData categoryData )
		{
			this.categoryData = categoryData;
			this.manager = shop;

			if( titleLabel )
			{
				titleLabel.text = KoLocalizationManager.Get.Translate( categoryData.titleLocalizationID );
			}
			if( headerRoot )
			{
				// The title text is still set above, but the header only shows when the category
				// has a non-empty title id.
				headerRoot.SetActive( !string.IsNullOrEmpty( categoryData.titleLocalizationID ) );
			}
			Refresh();
		}

		public void Refresh()
		{
			bool anyActive = false;

			//	Update the availability of the entries we already built
			for( int entryIndex = 0; entryIndex < entries.Count; entryIndex++ )
			{
				ShopItemEntry entry = entries[ entryIndex ];
				if( entry )
				{
					// Entries that are already built are only shown or hidden here, never
					// destroyed, so an item can become available again without being rebuilt.
					bool active = entry.Data.CalculateAvailability();
					if( entry.gameObject.activeSelf != active )
					{
						entry.gameObject.SetActive( active );
					}
					anyActive |= active;
				}
			}

			//	Build entries for items that became available
			for( int itemIndex = 0; itemIndex < categoryData.shopItemIDs.Count; itemIndex++ )
			{
				ShopItemData itemData = CatPurchaseManager.Get.GetShopItemData( categoryData.shopItemIDs[ itemIndex ] );
				if( itemData != null && !createdEntries.Contains( itemData.id ) && itemData.CalculateAvailability() )
				{
					// Rows are created up to the item's row index: with no rows and itemData.row
					// 2, three rows (indices 0, 1 and 2) are created before the entry is placed.
					while( rows.Count <= itemData.row )
					{
						GameObject rowObject = Instantiate( rowPrefab );
						rowObject.transform.SetParent( rowContainer, false );
						rowObject.SetActive( true );
						rows.Add( rowObject.GetComponent<ShopRowEntry>() );
					}

					GameObject prefab = Resources.Load<GameObject>( itemData.prefabID );
					GameObject entryObject = Instantiate( prefab );
					entryObject.transform.SetParent( rows[ itemData.row ].container, false );

					ShopItemEntry entry = entryObject.GetComponent<ShopItemEntry>();
					if( entry )
					{
						// Initialize is called before the entry is recorded, so the entry has
						// already refreshed itself with this manager and data.
						entry.Initialize( manager, itemData );
						entries.Add( entry );
						createdEntries.Add( itemData.id );
						anyActive = true;
					}
				}
			}

			for( int rowIndex = 0; rowIndex < rows.Count; rowIndex++ )
			{
				// Every row is reconstructed on every Refresh, including rows that already
				// existed, and the category is passed in so the row can read it.
				rows[ rowIndex ].ContstructRow( this );
			}

			// Hides the category when no entry was active or newly built.
			gameObject.SetActive( anyActive );
		}
	}
}
