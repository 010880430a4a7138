/*
 * Animates a coin UI element toward a coin target and back. Start takes the target from GlobalUI
 * when unassigned and converts its centre into the parent's local space. While isCollecting is
 * set, Update eases the coin toward that point; within one unit it stops, plays the glow animation
 * and after a second returns to the position stored by SetInitialPosition.
 */
using UnityEngine;
using System.Collections;
using Catastrophe;
using Quavarel.Managers;

public class coin : MonoBehaviour {
	
	public bool isCollecting;
	public GameObject target;

	private Vector3 oldPos;
	private Vector2 newPos;
	private RectTransform rectTransformTarget;
	
	public GameObject glow;

	// Use this for initialization
	void Start () {
		Canvas c = GetComponent<Canvas>();
		c.overrideSorting = true;
		c.sortingLayerName = "Layer01";

		// This default is always overwritten by the screen-to-local conversion at the end of
		// Start.
		newPos = new Vector3(-728f, -418f, 0f);
		if(target == null) {
			target = KoSingletonManager<GlobalUI>.Get.GetCoinTarget();
		}

		rectTransformTarget = target.GetComponent<RectTransform>();
		Vector3 pos = rectTransformTarget.TransformPoint(rectTransformTarget.rect.center);
		Vector3 screenPointPosition = RectTransformUtility.WorldToScreenPoint(Camera.main, pos);
		RectTransformUtility.ScreenPointToLocalPointInRectangle(transform.parent.GetComponent<RectTransform>(), screenPointPosition, Camera.main, out newPos);
	}

	// Update is called once per frame
	void Update (){
		if(isCollecting){
			// Lerp by deltaTime times 25 covers a share of the remaining distance each frame,
			// about 0.42 at 60 fps, so the coin slows as it nears the target.
			transform.localPosition = Vector3.Lerp(transform.localPosition, newPos, Time.deltaTime * 25f );
			if(Vector2.Distance(transform.localPosition, newPos) < 1f){
				isCollecting = false;
				StartCoroutine(CollectingCoin());
			}
		}
	}

	private IEnumerator CollectingCoin() {
		GetComponent<Animator>().Play("coin_collect_glow");
		yield return new WaitForSeconds(1f);
		this.transform.localPosition = oldPos;
	}

	public void ShowCoinGlow() {
		GetComponent<Animator>().Play("coin_collect_glow");
	}

	public void SetInitialPosition() {
		// Only records while not moving, so a coin in flight keeps its original return point.
		if(!isCollecting) {
			oldPos = this.transform.localPosition;
		}
	}

	public void MoveTowardsTarget(){
		isCollecting = true;
	}

	public void ResetCoin(){
		isCollecting = false;
		this.transform.localPosition = oldPos;
	}
			  
	public bool Collecting(){
		return isCollecting;
	}
}
