namespace Quavarel.UI
{
    /// <summary>
    /// Describes a UI entity that a <see cref="UIManager"/> can spawn: its id, prefab, kind and category.
    /// </summary>
    public interface IUIPrototype
    {
        string ID { get; }

        string Category { get; }

        UIEntityType EntityType { get; }

        /// <summary>The prefab (a <c>GameObject</c>) the entity is instantiated from.</summary>
        object Prefab { get; }

        PopupBlockMode BlockMode { get; }
    }
}
