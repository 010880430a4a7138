/*
 * Pairs a Text label, key, with an InputField, value.
 */
using Quavarel;
using UnityEngine;
using UnityEngine.UI;

public class SaveField : KoBaseMonoBehaviour 
{
	public Text key;
	public InputField value;
}
