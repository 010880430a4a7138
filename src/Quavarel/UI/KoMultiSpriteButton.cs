using UnityEngine.UI;

namespace Quavarel.UI
{
    /// <summary>
    /// A button drawn with several sprites (its images are children of the button rather than its one target graphic);
    /// it is pressed and blocked like any <see cref="Button"/>.
    /// </summary>
    public class KoMultiSpriteButton : Button
    {
    }
}
