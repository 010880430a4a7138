/*
 * Turns a left-mouse press over the card into a CAT_CARD_CLICKED event, while returning false from
 * the raycast filter so the card never counts as hit.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using Quavarel;

public class CatCardClickInterpreter : KoBaseMonoBehaviour, IPointerDownHandler, ICanvasRaycastFilter {

    public const string CAT_CARD_CLICKED = "CAT_CARD_CLICKED";

    public void OnPointerDown(PointerEventData data) {
    }

    public bool IsRaycastLocationValid(Vector2 screenPoint, Camera eventCamera) {
        if (Input.GetMouseButtonDown(0)) {
            KoEvents.DispatchEvent(CAT_CARD_CLICKED);
        }

        return false;
    }
}
