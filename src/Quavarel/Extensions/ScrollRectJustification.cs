namespace Quavarel.Extensions
{
    /// <summary>
    /// Where a <c>ScrollRect</c> places the object it centers on.
    /// </summary>
    public enum ScrollRectJustification
    {
        LEFT,
        TOP,
        CENTER,
        RIGHT,
        BOTTOM,
    }
}
