/*
 * Base of the dependency values. It keeps the dependency list, an ID or a name, a dirty flag, and
 * a callback that Dirty and ForceRebuild invoke with the value itself. Subclasses decide how the
 * flag drives recomputation.
 */
using System;
using System.Collections.Generic;

[Serializable]
public abstract class DependencyValue
{
    public delegate void ValueUpdatedCallback(DependencyValue value);
    /// <summary>
    /// The callback and the dependency list are marked NonSerialized, so serializers that honor
    /// that attribute skip them.
    /// </summary>
    [NonSerialized]
    public ValueUpdatedCallback OnValueUpdated;
    [NonSerialized]
    public List<DependencyValue> mDependsOn;
    public string Name { get; set; }

    public uint ID { get; set; }

    private bool mDirty;

    public DependencyValue(List<DependencyValue> dependsOn, uint id)
    {
        ID = id;
        mDependsOn = dependsOn;
    }

    public DependencyValue(List<DependencyValue> dependsOn, string name)
    {
        Name = name;
        mDependsOn = dependsOn;
    }

    public DependencyValue()
    {
    }

    /// <summary>
    /// Sets the flag unconditionally and then notifies listeners; the notification is skipped when
    /// no callback is attached.
    /// </summary>
    public virtual void Dirty()
    {
        DirtyFlag = true;
        if (OnValueUpdated != null)
        {
            OnValueUpdated(this);
        }
    }

    /// <summary>
    /// Notifies listeners without touching the flag; subclasses set the flag first.
    /// </summary>
    public virtual void ForceRebuild()
    {
        if (OnValueUpdated != null)
        {
            OnValueUpdated(this);
        }
    }

    public bool DirtyFlag
    {
        get
        {
            return mDirty;
        }
        set
        {
            mDirty = value;
        }
    }

    public abstract Type GetObjectType();
}
