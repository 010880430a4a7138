using UnityEngine;
using UnityEngine.UI;

namespace Catastrophe
{
	/// <summary>One ability row of a cat card: what the ability does and how it grows with the level.</summary>
	public class CatCardAbilityEntry : MonoBehaviour
	{
		public Text description;
		public Text levelDescription;
	}
}
