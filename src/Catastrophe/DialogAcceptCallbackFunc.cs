using System.Collections.Generic;

namespace Catastrophe
{
    /// <summary>
    /// Called with the cats chosen in a cat selection dialog.
    /// </summary>
    public delegate void DialogAcceptCallbackFunc(List<NewCatData> newCats);
}
