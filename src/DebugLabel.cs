/*
 * Debug text label whose text Initialize sets once.
 */
using UnityEngine;
using UnityEngine.UI;
using Quavarel;
using LabyrinthReference;

public class DebugLabel : KoBaseMonoBehaviour
{
	public Text label;
	
	public void Initialize(string title)
	{
		label.text = title;
	}
}
