/*
 * Rotates an optional cog by −30 degrees per second since level load and toggles a list of objects
 * together through Show.
 */
using UnityEngine;
using System.Collections.Generic;

public class TransitionCanvas : MonoBehaviour 
{
    public List<GameObject> activeGOs;
    public GameObject cog;
    
    private void Update()
    {
        if (cog != null)
        {
            cog.transform.rotation = Quaternion.Euler(0f, 0f, Time.timeSinceLevelLoad * -30f);
        }
    }
    
    public void Show(bool show)
    {
        for (int i = 0; i < activeGOs.Count; ++i)
        {
            activeGOs[i].SetActive(show);
        }
    }
}
