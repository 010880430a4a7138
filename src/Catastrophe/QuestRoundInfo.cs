/*
 * Sets up one round marker. It shows the round number, a lock, completed or not-available marker,
 * and difficulty colors, all chosen from the visibility, current and complete flags.
 */
using Quavarel;
using UnityEngine;
using UnityEngine.UI;
using Quavarel.UI;

namespace Catastrophe {
  public class QuestRoundInfo : KoBaseMonoBehaviour {
    [SerializeField] GameObject completed;
    [SerializeField] GameObject na;
    [SerializeField] Text roundText;
    [SerializeField] GameObject lockImage;
    [SerializeField] Image difficultyColorPip;
    [SerializeField] Image difficultyColorGradient;
    [SerializeField] Color[] roundColors;

    public void Initialize(int round, bool complete, bool current, bool visible) {
      lockImage.SetActive(!current && visible && !complete);
      completed.SetActive(complete && visible);
      na.SetActive(!visible);
      // The round is zero-based, so round 0 shows "1". Colors cycle through roundColors, so with
      // four colors round 5 uses index 1.
      roundText.text = (round + 1).ToString();
      difficultyColorPip.gameObject.SetActive(!complete && visible);
      difficultyColorGradient.gameObject.SetActive(current && visible);
      difficultyColorPip.color = roundColors[round % roundColors.Length];
      difficultyColorGradient.color = roundColors[round % roundColors.Length];
    }
  }
}
