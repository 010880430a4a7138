// Stand-in for Unity Standard Assets' Blur image effect: a camera component that blurs nothing headless.
using UnityEngine;

namespace UnityStandardAssets.ImageEffects
{
	/// <summary>
	/// Empty here, so it has none of the settings or render pass of the Standard Assets Blur.
	/// </summary>
	public class Blur : MonoBehaviour { }
}
