using UnityEngine;
using System.Collections;
using System.Diagnostics;

namespace Quavarel.Utils
{
    public static class KoRoutine
    {
        /// <summary>
        /// Call once per frame to execute a coroutine for a certain number of milliseconds.
        /// </summary>
        /// <returns>Returns true if the coroutine completed or yielded null.</returns>
        public static bool UpdateForMS(IEnumerator koroutineFunc, int milliseconds)
        {
            bool ret = true;
            if (koroutineFunc != null)
            {
                ret = false;
                Stopwatch watch = Stopwatch.StartNew();
                // A budget of zero or less skips the loop and returns false without advancing the
                // coroutine.
                while (watch.ElapsedMilliseconds < milliseconds)
                {
                    if (koroutineFunc.MoveNext())
                    {
                        // Non-null yields keep stepping within the budget; yielding null ends this
                        // frame's slice early.
                        if (koroutineFunc.Current == null)
                        {
                            ret = true;
                            break;
                        }
                    }
                    else
                    {
                        ret = true;
                        break;
                    }
                }
            }
            return ret;
        }
    }
}
