using System;
using System.Collections.Generic;
using UnityEngine;

namespace Catastrophe
{
	/// <summary>A named group of objects of which one is shown at a time (see ObjectEnabler).</summary>
	[Serializable]
	public class ObjectGroup
	{
		public string groupName;
		public List<Transform> objects = new List<Transform>();
		public string nameOfInitialActive;
	}
}
