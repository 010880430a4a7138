/*
 * Holds the UI references for one merge slot, which PopupMerge fills from usage counts.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Catastrophe
{
	public class mergeCatEntry: Quavarel.KoBaseMonoBehaviour
	{
		public Image border;
		public Image bg;
		public Image face;
		public Image typeIcon;
		public Text useCount;
		public GameObject cat;
		public CircleOutline outline;
	}
}
