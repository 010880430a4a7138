/*
 * An empty MonoBehaviour whose protected constructor limits construction to subclasses.
 */
using UnityEngine;
using Quavarel;
using Quavarel.UI;

namespace Catastrophe {
	public class Lens : MonoBehaviour {
		protected Lens() {
		}
	}
}
