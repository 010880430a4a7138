/*
 * Fills the popup with one entry for each bonus of the cat passed as the first argument, marking
 * an entry as owned unless its owned state is NotOwned. Entry objects are pooled across openings:
 * existing ones are reused by index, missing ones are created under the container, and leftover
 * ones are hidden. Closing dispatches CLOSE_BUFF_POPUP before the base close.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using Quavarel;
using Quavarel.UI;
using Quavarel.Managers;

namespace Catastrophe
{
    public class BuffInfoPopup : UIPopupBase
    {
	    [SerializeField]
	    private GameObject buffEntry = null;
        [SerializeField]
        private GameObject container = null;

	    private CatInstance cat = null;
	    private List<CatCardBuffEntry> buffs = new List<CatCardBuffEntry>();

	    public override void OnInitialize(object[] args)
		{
			cat = (CatInstance) args[0];

			for(int i = 0; i < cat.data.bonuses.Count; i++)
			{
				CatCardBuffEntry entry = null;

				if(i < buffs.Count)
				{
					entry = buffs[i];
				}
				else
				{
					GameObject go = Instantiate(buffEntry, Vector3.zero, Quaternion.identity) as GameObject;
                    go.transform.SetParent(container.transform);
					go.transform.localScale = Vector3.one;
					go.GetComponent<RectTransform>().anchoredPosition3D = Vector3.zero;
					entry = go.GetComponent<CatCardBuffEntry>();
					buffs.Add(entry);
				}

				bool isOwned = false;

				if(cat.GetBonusIndexOwnedState(i) != CatInstance.CatBonusOwnedState.NotOwned)
				{
					isOwned = true;
				}

				entry.gameObject.SetActive(true);
				entry.SetData(cat.data.bonuses[i], isOwned, false);
			}

			// E.g. after showing a cat with five bonuses, a cat with three reuses entries 0 to 2
			// and hides entries 3 and 4.
			for(int i = cat.data.bonuses.Count; i < buffs.Count; i++)
			{
				buffs[i].gameObject.SetActive(false);
			}
		}

        public override void AnimateAndClose()
        {
            KoEvents.DispatchEvent("CLOSE_BUFF_POPUP", new object[0]);
            base.AnimateAndClose();
        }
    }
}
