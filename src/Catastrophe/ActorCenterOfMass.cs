using UnityEngine;

namespace Catastrophe
{
	/// <summary>Marks the point of an actor's art that counts as its centre (where effects aim).</summary>
	public class ActorCenterOfMass : MonoBehaviour
	{
	}
}
