/*
 * Makes the attached Button dispatch a "BUTTON_AUDIO" event with its GameObject and a serialized
 * sound type on every click.
 */
using Quavarel;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Button))]
public class ButtonAudio : MonoBehaviour
{
   [SerializeField]
   private CatAudioManager.ButtonSound buttonType;

   public CatAudioManager.ButtonSound ButtonType { get { return buttonType; } set{ buttonType = value; } }

   private void Start()
   {
      Button buttonComponent = gameObject.GetComponent<Button>();
      if (buttonComponent != null)
      {
         buttonComponent.onClick.AddListener(PlaySound);
      }
   }

   private void PlaySound()
   {
      // buttonType is read at click time, so setting ButtonType after Start still changes what is
      // sent.
      KoEvents.DispatchEvent("BUTTON_AUDIO", gameObject, buttonType);
   }
}
