/*
 * Holds the Transform that shop entries are parented under, plus a hook that ShopCategoryEntry
 * calls on each Refresh; in this type the hook does nothing.
 */
using Quavarel;
using UnityEngine;

namespace Catastrophe
{
	public class ShopRowEntry : KoBaseMonoBehaviour
	{
		public			Transform			container;

		public            virtual               void            ContstructRow(ShopCategoryEntry category)
        {
		}
	}
}
