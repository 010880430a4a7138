/*
 * Button for one ScrollSnapRect page; Click jumps to page Index, so its creator must assign both
 * rect and Index.
 */
using UnityEngine;
using UnityEngine.UI;
using Catastrophe;
namespace Quavarel.UI
{
    public class ScrollSnapButton : MonoBehaviour
    {
        public Button button;
        public int Index
        {
            get;
            set;
        }
        public ScrollSnapRect rect
        {
            get;
            set;
        }
        public void Click()
        {
            rect.GoToScreen(Index);
        }

    }
}
