// Stand-in for Unity's UnityEngine.EventSystems: the UIBehaviour base, the EventSystem (current, drag threshold,
// selection), pointer event data and the pointer handler interfaces that the start's `click` calls.
using System;

namespace UnityEngine.EventSystems
{
	public abstract class UIBehaviour : MonoBehaviour
	{
		protected virtual void Awake() { }
		protected virtual void OnEnable() { }
		protected virtual void Start() { }
		protected virtual void OnDisable() { }
		protected virtual void OnDestroy() { }

		public virtual bool IsActive() { return isActiveAndEnabled; }
	}

	public class EventSystem : UIBehaviour
	{
		[SerializeField] int m_DragThreshold = 5;

		public static EventSystem current { get; set; }

		public int pixelDragThreshold { get { return m_DragThreshold; } set { m_DragThreshold = value; } }
		public GameObject currentSelectedGameObject { get; private set; }

		/// <summary>
		/// This stub only stores the object, whereas Unity's version also sends deselect and select
		/// events to the old and new objects.
		/// </summary>
		public void SetSelectedGameObject(GameObject selected) { currentSelectedGameObject = selected; }

		protected override void OnEnable()
		{
			base.OnEnable();
			if (current == null) current = this;
		}

		protected override void OnDisable()
		{
			// This stub leaves no current system, whereas Unity keeps a list of enabled event
			// systems and makes the next one current.
			if (current == this) current = null;
			base.OnDisable();
		}
	}

	public class BaseEventData
	{
		public BaseEventData(EventSystem eventSystem) { currentEventSystem = eventSystem; }

		public EventSystem currentEventSystem { get; private set; }
		public GameObject selectedObject { get; set; }
		public bool used { get; private set; }

		public void Use() { used = true; }
	}

	public class PointerEventData : BaseEventData
	{
		public enum InputButton { Left = 0, Right = 1, Middle = 2 }

		public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }

		public int pointerId { get; set; } = -1;
		public Vector2 position { get; set; }
		public Vector2 delta { get; set; }
		public Vector2 pressPosition { get; set; }
		public InputButton button { get; set; }
		public int clickCount { get; set; }
		public float clickTime { get; set; }
		public GameObject pointerPress { get; set; }
		public GameObject pointerEnter { get; set; }
	}

	public interface IEventSystemHandler { }

	public interface IPointerDownHandler : IEventSystemHandler
	{
		void OnPointerDown(PointerEventData eventData);
	}

	public interface IPointerUpHandler : IEventSystemHandler
	{
		void OnPointerUp(PointerEventData eventData);
	}

	public interface IPointerClickHandler : IEventSystemHandler
	{
		void OnPointerClick(PointerEventData eventData);
	}
}
