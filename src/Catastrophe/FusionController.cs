/*
 * KoBaseMonoBehaviour subclass with only an empty constructor.
 */
using UnityEngine;
using Quavarel;
using Spine;
using Quavarel.Managers;

namespace Catastrophe
{
    public class FusionController : KoBaseMonoBehaviour
    {
        public FusionController()
        {
        }
    }
}
