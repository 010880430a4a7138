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
        public ShopScrollRowEntry rect
        {
            get;
            set;
        }
        public void Click()
        {
            rect.GoToItem(Index);
        }

    }
}
