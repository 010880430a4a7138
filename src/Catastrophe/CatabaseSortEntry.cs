using UnityEngine;
using UnityEngine.UI;
using Quavarel;

namespace Catastrophe
{
	/// <summary>A section of the catabase: its title, the number of cats in it, and the container its entries go in.</summary>
	public class CatabaseSortEntry : KoBaseMonoBehaviour
	{
		public Text title;
		public Text count;
		public GameObject container;

		public void SetSortEntry(string titleText, int catCount)
		{
			title.text = titleText;
			count.gameObject.SetActive(catCount > 0);
			count.text = catCount.ToString();
		}
	}
}
