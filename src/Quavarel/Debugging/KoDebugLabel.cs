using UnityEngine.UI;

namespace Quavarel.Debugging
{
    /// <summary>
    /// A line of the debugger: a title and its value.
    /// </summary>
    public class KoDebugLabel : KoBaseMonoBehaviour
    {
        public Text label;
        public InputField inputField;
    }
}
