using UnityEngine;
using UnityEngine.EventSystems;

namespace Quavarel.UI
{
    /// <summary>
    /// A paged horizontal scroller: the pages are the children of <see cref="pageSelectionIcons"/>, laid out side by side
    /// <see cref="Offset"/> apart, and the container slides so that one page at a time is in view.
    /// Dispatches <see cref="CHANGED_PAGES"/> with the new page index.
    /// </summary>
    public class ScrollSnapRect : KoBaseMonoBehaviour, IPointerDownHandler, IPointerUpHandler
    {
        public const string CHANGED_PAGES = "changed_pages";

        #region Inspector Variables
        /// <summary>Container of the pages.</summary>
        public Transform pageSelectionIcons;

        /// <summary>Container of the page buttons.</summary>
        public Transform pageSelectionPips;

        [SerializeField]
        protected float snapSpeed = 10f;
        #endregion

        #region Fields
        protected int currentPage;
        protected Vector2 targetPosition;
        #endregion

        #region Properties
        /// <summary>Space between two pages.</summary>
        public int Offset { get; set; }

        /// <summary>True while the player holds the pages.</summary>
        public bool IsDragging { get; protected set; }
        #endregion

        #region Monobehaviour methods
        protected override void Start()
        {
            base.Start();
            Rebuild();
        }

        protected virtual void Update()
        {
            RectTransform content = pageSelectionIcons as RectTransform;
            if (content != null && !IsDragging)
            {
                content.anchoredPosition = Vector2.Lerp(content.anchoredPosition, targetPosition, Mathf.Clamp01(snapSpeed * Time.deltaTime));
            }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Slides to the page with the given index.
        /// </summary>
        public void GoToScreen(int page)
        {
            int pageCount = pageSelectionIcons != null ? pageSelectionIcons.childCount : 0;
            currentPage = Mathf.Clamp(page, 0, Mathf.Max(pageCount - 1, 0));
            targetPosition = new Vector2(-currentPage * PageStep, 0f);

            KoEvents.DispatchEvent(CHANGED_PAGES, currentPage);
        }

        /// <summary>
        /// Lays the pages out again (after pages were added or removed) and returns to the current page.
        /// </summary>
        public void Rebuild()
        {
            if (pageSelectionIcons == null)
                return;

            float step = PageStep;
            for (int index = 0; index < pageSelectionIcons.childCount; ++index)
            {
                RectTransform page = pageSelectionIcons.GetChild(index) as RectTransform;
                if (page != null)
                {
                    page.anchoredPosition = new Vector2(index * step, 0f);
                }
            }

            GoToScreen(currentPage);
        }

        protected float PageStep
        {
            get
            {
                RectTransform first = pageSelectionIcons != null && pageSelectionIcons.childCount > 0 ? pageSelectionIcons.GetChild(0) as RectTransform : null;
                return (first != null ? first.rect.width : 0f) + Offset;
            }
        }
        #endregion

        #region Event Listeners
        public void OnPointerDown(PointerEventData eventData)
        {
            IsDragging = true;
        }

        public void OnPointerUp(PointerEventData eventData)
        {
            IsDragging = false;

            RectTransform content = pageSelectionIcons as RectTransform;
            float step = PageStep;
            if (content != null && step > 0f)
            {
                GoToScreen(Mathf.RoundToInt(-content.anchoredPosition.x / step));
            }
        }
        #endregion
    }
}
