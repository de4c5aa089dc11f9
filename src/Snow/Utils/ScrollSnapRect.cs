/*
 * Lays the content's children out side by side, moves the content horizontally with the pointer,
 * and on release snaps it to a whole page. Init must run first, because it counts and places the
 * pages. The drag handlers then compare the content's x at the start and end of the drag, and
 * SetPage both moves the content and notifies listeners.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace Snow.Utils
{
    /// <summary>
    /// Pages the children of content one page width apart. A drag that ends past the threshold
    /// snaps to the next or previous page; every page change raises PageChanged.
    /// </summary>
    public class ScrollSnapRect : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
    {
        public delegate void OnPageChanged(int page);
        public event OnPageChanged PageChanged;

        [SerializeField]
        private RectTransform _content;

        [SerializeField]
        private float _pageWidth = 1080f;

        /// <summary>
        /// Share of a page width a drag must pass to change the page.
        /// </summary>
        [SerializeField]
        private float _threshold = 0.2f;

        [HideInInspector]
        public int startingPage = 0;

        private int _pageCount;
        private int _currentPage;
        private float _dragStartX;

        public int CurrentPage
        {
            get { return _currentPage; }
        }

        public void Init()
        {
            _pageCount = _content.childCount;
            for (int i = 0; i < _pageCount; i++)
            {
                RectTransform page = _content.GetChild(i).GetComponent<RectTransform>();
                // Page i sits at x = i × width, so three pages at the default width sit at 0, 1080
                // and 2160.
                page.anchoredPosition = new Vector2(i * _pageWidth, 0f);
            }
            // A starting page at or past the page count falls back to the first page.
            SetPage(startingPage < _pageCount ? startingPage : 0);
        }

        private void SetPage(int page)
        {
            _currentPage = page;
            // Shifting the content left by page × width brings that page to the origin. Page 2
            // gives x = -2160 at the default width.
            _content.anchoredPosition = new Vector2(-page * _pageWidth, _content.anchoredPosition.y);
            if (PageChanged != null)
            {
                PageChanged(page);
            }
        }

        public void OnBeginDrag(PointerEventData eventData)
        {
            _dragStartX = _content.anchoredPosition.x;
        }

        public void OnDrag(PointerEventData eventData)
        {
            _content.anchoredPosition = new Vector2(_content.anchoredPosition.x + eventData.delta.x, _content.anchoredPosition.y);
        }

        public void OnEndDrag(PointerEventData eventData)
        {
            float offset = _content.anchoredPosition.x - _dragStartX;
            int page = _currentPage;
            // Worked case with width 1080 and threshold 0.2, which give a limit of 216. A drag
            // from x -1080 to -1400 has an offset of -320 and moves to the next page. An offset of
            // -200 snaps back to the current page. The last page cannot advance further.
            if (offset < -_pageWidth * _threshold && _currentPage < _pageCount - 1)
            {
                page++;
            }
            else if (offset > _pageWidth * _threshold && _currentPage > 0)
            {
                page--;
            }
            SetPage(page);
        }
    }
}
