/*
 * Edits one store product as a form row. Data builds a new Ko_StoreProductData from the input
 * fields' text and the toggle on each read, and its setter fills the same fields back from such an
 * object. IsValid only checks the default ID, web price and name fields. Start greys out the iOS
 * ID, Android ID and mobile price fields and sets their placeholders.
 */
using Quavarel;
using Quavarel.Store;
using Quavarel.Utils;
using UnityEngine;
using UnityEngine.UI;

public class IAPOverlayEntry : KoBaseMonoBehaviour, IOverlayEntry 
{
	[SerializeField] protected InputField idInput;
	[SerializeField] protected InputField iosIDInput;
	[SerializeField] protected InputField androidIDInput;
	[SerializeField] protected InputField mobilePriceInput;
	[SerializeField] protected InputField webPriceInput;
	[SerializeField] protected InputField nameInput;
	[SerializeField] protected Toggle isConsuableInput;


	public bool IsValid 
	{
		get 
		{ 
			bool valid = true;

			// Each check is ANDed in, so any one empty field makes the result false.
			valid &= !string.IsNullOrEmpty(this.idInput.text); 
			valid &= !string.IsNullOrEmpty(this.webPriceInput.text); 
			valid &= !string.IsNullOrEmpty(this.nameInput.text); 

			return valid;
		}
	}

	public object Data 
	{
		get
		{
			Ko_StoreProductData product_data = new Ko_StoreProductData();

			product_data.defaultID = this.idInput.text;
			product_data.iOSID = this.iosIDInput.text;
			product_data.androidID = this.androidIDInput.text;
			product_data.priceMobile = this.mobilePriceInput.text;
			product_data.priceWeb = this.webPriceInput.text;
			// The default price takes the web price text, so both always hold the same value.
			product_data.priceDefault = this.webPriceInput.text;
			product_data.name = this.nameInput.text;
			product_data.consumable = this.isConsuableInput.isOn;

			return product_data;
		}

		set 
		{ 
			// A null or any other type leaves every field unchanged.
			if(value is Ko_StoreProductData == false) return;

			Ko_StoreProductData product_data = value as Ko_StoreProductData;

			this.idInput.text = product_data.defaultID ?? string.Empty;
			this.iosIDInput.text = product_data.iOSID ?? string.Empty;
			this.androidIDInput.text = product_data.androidID ?? string.Empty;
			this.mobilePriceInput.text = product_data.priceMobile ?? string.Empty;
			this.webPriceInput.text = product_data.priceWeb ?? string.Empty;
			this.nameInput.text = product_data.name;
			this.isConsuableInput.isOn = product_data.consumable;
		}
	}


	protected override void Start()
	{
		base.Start();

		iosIDInput.textComponent.color = Color.gray;
		(iosIDInput.placeholder as Text).text = "Not Supported...";

		androidIDInput.textComponent.color = Color.gray;
		(androidIDInput.placeholder as Text).text = "Not Supported...";

		mobilePriceInput.textComponent.color = Color.gray;
		(mobilePriceInput.placeholder as Text).text = "Not Supported...";
	}
}
