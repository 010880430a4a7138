namespace Quavarel
{
    /// <summary>
    /// What a static variable is connected to by <see cref="StaticVariableConnect"/>.
    /// </summary>
    public enum DestinationType
    {
        Disabled,
        Script_EventSystem_DragThreshold,
    }
}
