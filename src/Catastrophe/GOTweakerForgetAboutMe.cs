/*
 * Tells GOTweaker to forget this GameObject when it is destroyed.
 */
using UnityEngine;

namespace Catastrophe
{
	public class GOTweakerForgetAboutMe : MonoBehaviour 
	{
		public void OnDestroy()
		{
			GOTweaker.ForgetAbout( gameObject, false );
		}
	};
}
