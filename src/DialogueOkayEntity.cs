/*
 * Fills a dialogue panel from the data the base initializer provides: title and description are
 * translated, and each is hidden when its ID is empty. The description also gets placeholder
 * values from the dialogue manager, a sprite is loaded from an atlas, and the highlight is turned
 * off.
 */
using UnityEngine;
using UnityEngine.UI;
using Quavarel.UI;
using Quavarel;
using Quavarel.Managers;

public class DialogueOkayEntity : KoDialoguePanelBase {

	[SerializeField]
	private Text title;
	[SerializeField]
	private Text desc;
	[SerializeField]
	private Image image;
	[SerializeField]
	private GameObject highlight;

	public override void OnInitialize (object[] args) {
		base.OnInitialize (args);
		// When data is null, every widget keeps its current state.
		if( data != null ) {

			if( string.IsNullOrEmpty( data.titleID ) ) {
				title.gameObject.SetActive( false );
			} else {
				title.gameObject.SetActive( true );
				title.text = CatLocalizationManager.Get.Translate( data.titleID );
			}

			if( string.IsNullOrEmpty( data.descID ) ) {
				desc.gameObject.SetActive( false );
			} else {
				desc.gameObject.SetActive( true );
				desc.text = CatLocalizationManager.Get.Translate( 
					data.descID,
					KoSingletonManager< CatDialogueManager >.Get.GetReplacementDictionary( data )
				);
			}


			// Used whenever data.atlas is null or empty.
			string atlas = "Art/UI Atlas/ui_atlas_dialogue";
			if( !string.IsNullOrEmpty( data.atlas ) ) {
				atlas = data.atlas;
			}
			Sprite toUse = KoAssetLoader.LoadSpriteFromAtlas( atlas, data.spriteID );
			// A failed sprite load leaves the image's existing sprite in place.
			if( toUse != null ) {
				image.sprite = toUse;
			}

			// The highlight is optional; an unassigned field is skipped.
			if( highlight != null ) {
                highlight.SetActive( false );
			}
		}
	}

}
