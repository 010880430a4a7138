/*
 * Listens for one named event and shows its first parameter in a UI Text. Depending on textStyle,
 * it formats the parameter as a friendly cost number, shows it as a plain string, or refreshes a
 * localized text with a replacement dictionary. The last style can also fill a mask image with a
 * count/total ratio taken from that dictionary. The listener is registered in Start with whatever
 * eventName holds at that time.
 */
using Quavarel;

namespace Catastrophe
{
	using System.Collections.Generic;
	using UnityEngine.UI;
	public class UITextEventListener : KoBaseMonoBehaviour, IEventListener
	{
		public enum TextStyle
		{
			Cost,
			String,
			LocStringReplacements,
			LocStringReplacementsWithMask,
		}

		public string eventName;
		public Text uiText;
		public TextStyle textStyle;
		public Image mask;

		protected override void Start()
		{
			KoEvents.RegisterEventListener(eventName, this, EventListener);
		}

		public void EventListener(EventParamsInfo epi)
		{
			switch (textStyle)
			{
				case TextStyle.Cost:
					double cost = epi.GetParameter<double>(0, 0);
					uiText.text = MathTools.CreateFriendlyNumString(cost);
					break;
				case TextStyle.String:
					uiText.text = epi.GetParameter<string>(0, null);
					break;
				case TextStyle.LocStringReplacements:
					{
						// The explicit cast throws InvalidCastException unless uiText is actually
						// a KoLocalizableText.
						var localizableText = (KoLocalizableText)uiText;
						var replacements = epi.GetParameter<Dictionary<string, string>>(0, null);
						localizableText.Refresh(replacements);
					}
					break;
				case TextStyle.LocStringReplacementsWithMask:
					{
						var localizableText = (KoLocalizableText)uiText;
						var replacements = epi.GetParameter<Dictionary<string, string>>(0, null);
						localizableText.Refresh(replacements);
						if (mask != null)
						{
							int count = 0;
							// TryParse leaves 0 when the text does not parse, so an unparsable
							// count gives an empty fill.
							int.TryParse(replacements["count"], out count);
							int total = 0;
							int.TryParse(replacements["total"], out total);
							// A zero total skips the update, so no division happens and the mask
							// keeps its previous fill.
							if (total != 0)
							{
								// Casting count to float first avoids integer division; count 3
								// and total 4 give 0.75, not 0.
								mask.fillAmount = (float)count / total;
							}
						}
					}
					break;
				default:
					throw new System.NotImplementedException("unknown case " + textStyle);

			}
		}
	}
}
