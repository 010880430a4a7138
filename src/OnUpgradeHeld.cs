/*
 * Repeats a button's click while it is held: after 1.5 seconds of holding, onClick is invoked
 * about every 0.1 seconds until the pointer is released or the button stops being interactable.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System.Collections;
using System.Collections.Generic;

public class OnUpgradeHeld : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
{
	public bool isPressed;

    Button thisButton;

	float timer;

    // Use this for initialization
    void Start ()
    {
        thisButton = gameObject.GetComponent<Button>();
    }
	
	public void OnPointerDown (PointerEventData eventData)
	{
        isPressed = true;
        StartCoroutine(UpgradeWhileDown());
	}

	public void OnPointerUp (PointerEventData eventData)
	{
        isPressed = false;
	}

    public IEnumerator UpgradeWhileDown()
    {
        yield return new WaitForSeconds(1.5f);
        while (isPressed)
        {
            // Frame times add up in timer until they reach 0.1 s, then the count restarts; at 60
            // fps that is about every sixth or seventh frame.
            if (timer >= .1f)
            {
                if(thisButton.interactable)
                {
                    thisButton.onClick.Invoke();
                }
                else if(!thisButton.interactable)
                {
                    // Ends the repeat once the button is non-interactable, even while it is still
                    // held.
                    isPressed = false;
                }

                timer = 0;
            }

            timer += Time.deltaTime;
            yield return null;      
        }
    }
}
