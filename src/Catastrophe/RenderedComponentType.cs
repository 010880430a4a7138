namespace Catastrophe
{
    /// <summary>
    /// The kinds of components that draw an object, for changing only one kind's sorting layer.
    /// </summary>
    public enum RenderedComponentType
    {
        /// <summary>
        /// ALL stands for every kind at once, not for a component of its own.
        /// </summary>
        ALL,
        MESH_RENDERER,
        SPRITE_RENDERER,
        CANVAS,
    }
}
