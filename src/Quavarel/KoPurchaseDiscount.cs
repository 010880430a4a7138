/*
 * Plain data record for one discount: an id, an op string, a float value, a time-window id and a
 * list of purchase item IDs.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

using Quavarel.Utils;
using Quavarel.Store;
using Quavarel.Debugging;
using Quavarel.Managers;

namespace Quavarel
{
	public class KoPurchaseDiscount
	{
		public string id;
		public string op;
		public float value;
		public string timeWindowID;
		public List<string> purchaseItemIDs = new List<string>();
	}
}
