using System;
using Quavarel.Managers;
using UnityEngine;
using UnityEngine.UI;


namespace Catastrophe
{
	/// <summary>
	/// Handles the application of the tabbing behavior in the UI.
	/// </summary>
	public class PanelSelector : MonoBehaviour
	{
		#region Editor References
		/// <summary>
		/// GOS represnting the different panels to switch between
		/// </summary>
		public GameObject[] panelGOs;
		
		public UnityEngine.UI.Button[] panelButtons;
		#endregion Editor References
		
		
		#region Non Editor References
		public int welcomeBackPanelIndex;
		
		/// <summary>
		/// current index of the currently active panel
		/// </summary>
		private int mPanelIndex;
		#endregion Non Editor References
		
		
		
		public void Awake ()
		{
			// -1 marks "no panel"; SetPanelActive ignores out-of-range indices, so an empty panel
			// list turns nothing on or off.
			mPanelIndex = (panelGOs.Length > 0) ? 0 : -1;
		}

		public void Start ()
		{
			for (int i = 0; i < panelGOs.Length; ++i)
			{
				SetPanelActive(i, i == mPanelIndex);
			}
		}
		
		public void SelectPanel(int panelIndex)
		{
			// The old panel is turned off first, so selecting the current index turns it off and
			// then back on.
			SetPanelActive(mPanelIndex, false);
	
			mPanelIndex = panelIndex;
			
			SetPanelActive(mPanelIndex, true);
		}
		
		private void SetPanelActive(int index, bool active)
		{
			if (index >= 0 && index < panelGOs.Length)
			{
				GameObject panelGO = panelGOs[index];
				if (panelGO != null)
					panelGO.SetActive(active);
				
				// panelButtons uses the panel index, so it must be at least as long as panelGOs or
				// this throws.
				Button pausedButton = panelButtons[index];
				if (pausedButton != null)
					pausedButton.interactable = !active;
			}
		}

		public void SelectWelcomeBackPanel()
		{
			SelectPanel(welcomeBackPanelIndex);
		}
	}

	/// <summary>
	/// A serializable wrapper around an array of gameobjects.
	/// </summary>
	[Serializable]
	public class GOArray
	{
		public GameObject[] goArray;
	}
}
