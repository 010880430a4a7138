/*
 * Shows one roster's stats as a list of rows. SetData sets the translated title and the roster
 * type. Refresh then destroys the earlier rows and creates one StatEntry per stat from the
 * player's roster stats, skipping buffed healing.
 */
using Quavarel;
using Quavarel.Managers;
using Quavarel.UI;
using Quavarel.Extensions;
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;


namespace Catastrophe {
  public class StatRosterEntry : KoBaseMonoBehaviour {
    [Header("Header")]
    [SerializeField] protected Text titleLabel;
    [SerializeField] protected GameObject headerRoot;
    [SerializeField] protected GameObject statEntry;
    [SerializeField] protected GameObject statContainer;

    private PopupStats.Rosters rosterType;
    private List<StatEntry> entries = new List<StatEntry>();

    public void SetData(PopupStats.Rosters roster) {
      if (titleLabel) {
        // The title key is built as "roster_", then the roster name in lowercase, then "_title".
        titleLabel.text = KoLocalizationManager.Get.Translate("roster_" + roster.ToString().ToLower() + "_title");
      }
      rosterType = roster;
      Refresh();
    }

    public void Refresh() {
      foreach (StatEntry oldEntry in entries) {
        // The check skips entries whose objects were already destroyed elsewhere.
        if (oldEntry) {
          GameObject.Destroy(oldEntry.gameObject);
        }
      }
      entries.Clear();
      Dictionary<PopupStats.RosterStats, double> data = PlayerInfo.Get.RosterStats(rosterType);
      int index = 0;
      foreach (var stat in data.Keys) {
        if (stat == PopupStats.RosterStats.BuffedHealing) {
            continue;
        }
        GameObject gameObject = GameObject.Instantiate(statEntry);
        gameObject.transform.SetParent(statContainer.transform, false);
        gameObject.GetComponent<RectTransform>().localScale = Vector3.one;
        StatEntry se = gameObject.GetComponent<StatEntry>();
        entries.Add(se);

        double stat_value = data[stat];

        System.String s = string.Empty;
        System.String scale = string.Empty;
        FriendlyNum num = new FriendlyNum(false);
        // The value is split into a display number and a scale, which fill the same
        // amount-and-scale template that currency readouts use.
        num.CreateString(stat_value, out s, out scale);
        se.SetInformation(
          KoLocalizationManager.Get.Translate("stat_" + stat.ToString()),
          KoLocalizationManager.Get.Translate("main_panel_soft_currency",
            new Dictionary<string, string> {
              {"amount", s},
              {"scale", scale}
            }),
          string.Empty,
          index % 2 == 0
        );
        // The index advances only for rows actually created. This keeps the alternating flag in
        // step with the visible rows even after a skipped stat.
        index++;
      }
    }
  }
}
