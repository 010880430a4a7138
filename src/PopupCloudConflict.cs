/*
 * Shows the local save and a cloud save side by side so the player can choose between them, and
 * returns that choice. OnInitialize fills the local column from the live player data and the game
 * clock. It fills the cloud column from the string dictionary passed as the first argument, read
 * through a loading context with fallbacks when a key is absent. CloseYes and CloseNo put true or
 * false into returnValues and close.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;
using Catastrophe;
using Quavarel;
using Quavarel.Managers;
using Quavarel.UI;

public class PopupCloudConflict : UIPopupBase {

  [SerializeField]
  [Header("Local Save")]
  private Text localSC;
  [SerializeField]
  private Text localHC;
  [SerializeField]
  private Text localPC;
  [SerializeField]
  private Text localLocation;
  [SerializeField]
  private Text localTime;

  [SerializeField]
  [Header ("Cloud Save")]
  private Text cloudSC;
  [SerializeField]
  private Text cloudHC;
  [SerializeField]
  private Text cloudPC;
  [SerializeField]
  private Text cloudLocation;
  [SerializeField]
  private Text cloudTime;

  /// <summary>
  /// Each label is optional; unassigned labels are skipped, so the layout can show only some of the
  /// fields.
  /// </summary>
  public override void OnInitialize(object[] args) {
    base.OnInitialize(args);
    
    // The cloud save arrives as a string dictionary and is read through a loading context, the
    // same way saved values are parsed elsewhere.
    Dictionary<string, string> cloudSave = args[0] as Dictionary<string, string>;
    KoLoadingContext KLC = new KoLoadingContext(cloudSave);

    if(localSC != null)
      localSC.text = Catastrophe.MathTools.CreateFriendlyNumString(PlayerInfo.Get.SoftCurrency);
    if(localHC != null)
      localHC.text = Catastrophe.MathTools.CreateFriendlyNumString(PlayerInfo.Get.HardCurrency);
    if(localPC != null)
      localPC.text = PlayerInfo.Get.PrestigeCurrency.ToString("0");
    if(localLocation != null)
      localLocation.text = PlayerInfo.Get.location.ToString();
    if(localTime != null)
      localTime.text = MainGame.GameNow.ToString("yyyy\\/MM\\/dd HH:mm");

    // Missing cloud values fall back to zero, and a missing last-played time falls back to the
    // current time.
    if(cloudSC != null)
      cloudSC.text = Catastrophe.MathTools.CreateFriendlyNumString(KLC.LoadDouble("soft currency", 0.0));
    if(cloudHC != null)
      cloudHC.text = Catastrophe.MathTools.CreateFriendlyNumString(KLC.LoadDouble("hard currency", 0.0));
    if(cloudPC != null)
      cloudPC.text = KLC.LoadDouble("prestige currency", 0.0).ToString("0");
    if(cloudLocation != null)
      cloudLocation.text = KLC.LoadInt("location", 0).ToString();
    if(cloudTime != null){
      System.DateTime lastPlayed = KLC.LoadDateTime("lastTimePlayed", System.DateTime.Now);
      // The escaped slashes are written literally instead of as the culture's date separator,
      // giving e.g. 2024/03/05 14:30 in any locale.
      cloudTime.text = lastPlayed.ToString("yyyy\\/MM\\/dd HH:mm");
    }
  }

  /// <summary>
  /// Returns true to whoever opened the popup.
  /// </summary>
  public void CloseYes() {
    Debug.Log("TRUE");
    returnValues = new List<object>{ true };
    AnimateAndClose();
  }

  /// <summary>
  /// Returns false to whoever opened the popup.
  /// </summary>
  public void CloseNo() {
    Debug.Log("FALSE");
    returnValues = new List<object>{ false };
    AnimateAndClose();
  }
}
