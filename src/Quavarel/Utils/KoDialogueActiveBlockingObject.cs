/*
 * Marker component holding a canDrag flag and no behaviour of its own.
 */
namespace Quavarel.Utils {
    public class KoDialogueActiveBlockingObject : KoBaseMonoBehaviour {

        public bool canDrag = false;
    }
}
