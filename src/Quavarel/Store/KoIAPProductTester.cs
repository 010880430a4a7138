/*
 * When the scene starts, and only if an IAP store singleton exists, fills productContainer with
 * one KoIAPProductEntry row for every store-ID entry of every IAP definition.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

using Quavarel.Managers;
using Quavarel.Extensions;

namespace Quavarel.Store
{
	public class KoIAPProductTester : KoBaseMonoBehaviour
	{
		public Transform productContainer;
		public GameObject productPrefab;

		protected override void Start()
		{
			base.Start();

			if(KoBaseIAPStore.Exists)
			{
				IList<KoIAPDefinition> defs = KoIAPManager.Get.GetAllIAPDefinitions();
				
				if(defs != null)
				{
					foreach(KoIAPDefinition def in defs)
					{
						IEnumerable<KoIAPDefinition.IAPStoreID> storeIDs = def.GetStoreIDs();

						foreach(KoIAPDefinition.IAPStoreID storeID in storeIDs)
						{
							// Looks up the discount-group variant's master ID with substitutions
							// off, so that exact variant is tested. An unknown ID gives a null
							// product and a row of "?".
							Product product = KoIAPManager.Get.GetProductByMasterID(def.GetModifiedMasterID(storeID.discountGroupID), false);
							GameObject entryObj = Instantiate(productPrefab);
							entryObj.transform.SetParent(productContainer, false);

							KoIAPProductEntry entry = entryObj.GetComponent<KoIAPProductEntry>();
							entry.Initialize(def, product);
						}
					}
				}
			}
		}
	}
}
