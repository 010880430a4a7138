/*
 * A summon box entry screen that holds the UI references for one gacha box and a list of cat data
 * with a cursor that wraps at both ends. It also builds the replacement table for countdown text.
 * IndexSet finds the cursor position by name in entries, and NextData and PrevData then read
 * entryData at that position, so the two lists are read at the same index. Each read of NextData
 * or PrevData moves the cursor before it returns, so reading either property twice in a row steps
 * twice.
 */
using System;
using System.Collections.Generic;
using Quavarel;
using UnityEngine;
using UnityEngine.UI;

namespace Catastrophe
{
	public class SummonEntryScreen : KoBaseMonoBehaviour
	{
		private const float LARGE_CELL_COUNT = 15.0f;
		private const float MEDIUM_CELL_COUNT = 12.0f;
		private const float MEDIUM_SMALL_CELL_COUNT = 9.0f;
		private const float SMALL_CELL_COUNT = 8.0f;
		private const float QUAD_CELL_COUNT = 4.0f;
		private const float SMALLER_CELL_COUNT = 6.0f;

		public Image[] gachaStars;
		public Image box;
		public KoLocalizableText gatchaDesc;
		public GameObject entryPrefab;
		public GameObject entryContainer;
		public GridLayoutGroup containerGroup;
		public GameObject freeGachaRoot;
		public Text freeGachaText;
		public GameObject timeLeftRoot;
		public Text timeLeftText;
		public Image banner;
		public Image bg;
		public Image border;
		public Button purchaseButton;
		public Button reRollButton;

		protected GachaBoxData gachaBoxData;
		protected int dataIndex;
		protected CatData indexSet;

		private List<string> entries = new List<string>();
		private List<CatData> entryData = new List<CatData>();

		/// <summary>
		/// Pre-increments the cursor and wraps past the end to 0. For example, with 3 entries and
		/// dataIndex 2, the cursor becomes 3, is reset to 0, and entryData[0] is returned. With an
		/// empty list the indexer throws.
		/// </summary>
		public CatData NextData
		{
			get
			{
				dataIndex += 1;
				if (dataIndex >= entryData.Count)
				{
					dataIndex = 0;
				}
				return entryData[dataIndex];
			}
		}

		/// <summary>
		/// Pre-decrements the cursor and wraps below 0 to the last index. For example, with 3
		/// entries and dataIndex 0, the cursor becomes -1, is set to 2, and entryData[2] is
		/// returned.
		/// </summary>
		public CatData PrevData
		{
			get
			{
				dataIndex -= 1;
				if (dataIndex < 0)
				{
					dataIndex = entryData.Count - 1;
				}
				return entryData[dataIndex];
			}
		}

		public CatData IndexSet
		{
			get
			{
				return indexSet;
			}
			set
			{
				indexSet = value;
				// IndexOf returns -1 when the name is not in entries. The next NextData read then
				// lands on index 0, and the next PrevData read wraps to the last entry. A null
				// value throws here on value.name.
				dataIndex = entries.IndexOf(value.name);
			}
		}

		protected int FreeSummonCount()
		{
			return 0;
		}

		protected bool HasFreeGachas()
		{
			return (FreeSummonCount() > 0);
		}

		protected virtual Dictionary<string, string> GetReplacements()
		{
			KoTimeWindow window = null;
			TimeSpan remainingTime;
			if (window != null)
			{
				remainingTime = window.TimeRemaining(MainGame.GameNow);
			}
			else
			{
				remainingTime = new TimeSpan();
			}

			// "N0" gives whole numbers with group separators, so a TotalHours of 49.25 becomes
			// "49". "D2" zero-pads, so 5 minutes becomes "05".
			string days = remainingTime.Days.ToString("N0");
			string hours = remainingTime.Hours.ToString("N0");
			string totalHours = remainingTime.TotalHours.ToString("N0");
			string minutes = remainingTime.Minutes.ToString("D2");
			string seconds = remainingTime.Seconds.ToString("D2");
			string contextualTime = string.Empty;
			// Only the largest non-zero unit is used. For example, 1 day 3 hours picks
			// shop_days_remaining with days "1", and 0:04:30 picks the minutes text with "04".
			// When every unit is zero, contextualTime stays empty.
			if (remainingTime.Days > 0)
			{
				contextualTime = CatLocalizationManager.Get.Translate("shop_days_remaining", new Dictionary<string, string>
				{
					{ "days", days.ToString() }
				});
			}
			else if (remainingTime.Hours > 0)
			{
				contextualTime = CatLocalizationManager.Get.Translate("shop_hours_remaining", new Dictionary<string, string>
				{
					{ "hours", hours.ToString() }
				});
			}
			else if (remainingTime.Minutes > 0)
			{
				contextualTime = CatLocalizationManager.Get.Translate("shop_minutes_remaining", new Dictionary<string, string>
				{
					{ "minutes", minutes.ToString() }
				});
			}
			else if (remainingTime.Seconds > 0)
			{
				contextualTime = CatLocalizationManager.Get.Translate("shop_seconds_remaining", new Dictionary<string, string>
				{
					{ "seconds", seconds.ToString() }
				});
			}

			// Every raw unit is returned next to the chosen contextual string, so a localized
			// template can use any of them.
			Dictionary<string, string> replacements = new Dictionary<string, string>
			{
				{ "days", days },
				{ "totalHours", totalHours },
				{ "hours", hours },
				{ "minutes", minutes },
				{ "seconds", seconds },
				{ "contextualTime", contextualTime },
			{ "amount", FreeSummonCount().ToString() }
			};
			return replacements;
		}
	}
}
