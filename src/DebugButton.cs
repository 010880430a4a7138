/*
 * Debug button that shows a title, runs a callback on click and shows any non-null string the
 * callback returns as the new label.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Quavarel;
using LabyrinthReference;

public class DebugButton : KoBaseMonoBehaviour
{
	public Text label;
	public Button button;
	
	public void Initialize(string title, Func<string> action)
	{
		label.text = title;
		button.onClick.AddListener(() =>
		                           {
			string result = action.Invoke();
			if (result != null)
			{
				label.text = result;
			}
		});
	}
}
