/*
 * Holds seven loading-screen hint texts as English string constants named tip_0 to tip_6. The
 * component has no fields, methods or state of its own. Because they are constants, the texts are
 * fixed at compile time and copied into any code that reads them.
 */
using Quavarel;

namespace Catastrophe
{
    /// <summary>
    /// The tips that the loading screen cycles through (<see cref="Bootstrap.LoadTips"/> reads every tip_N in order).
    /// </summary>
    public class LoadingTips : KoBaseMonoBehaviour
    {
        public const string tip_0 = "Tip: Tap the enemies to help your cats attack!";
        public const string tip_1 = "Tip: Merge two cats with the same stars to get a cat with one more star.";
        public const string tip_2 = "Tip: Level up your cats with gold to make them hit harder.";
        public const string tip_3 = "Tip: Catch the blimp cat when it flies by for a bonus.";
        public const string tip_4 = "Tip: Summon boxes hold new cats. Rarer boxes hold rarer cats.";
        public const string tip_5 = "Tip: Beat the boss before the timer runs out to reach the next location.";
        public const string tip_6 = "Tip: Your cats keep fighting while you are away. Come back for your gold!";
    }
}
