/*
 * Holds a lazily computed reference value in a dependency graph. GetValue recomputes it from the
 * dependency list while the dirty flag is set, and SetValue stores a clone of a new value and
 * marks it dirty.
 */
using System;
using System.Collections.Generic;

public class DependencyObject<T> : DependencyValue where T : ICloneable
{
    public delegate T ValueFunc(List<DependencyValue> dependents);

    private T mValue;
    private ValueFunc mValueFunc;

    public DependencyObject(List<DependencyValue> dependsOn, ValueFunc func, uint id)
        : base(dependsOn, id)
    {
        mValue = default(T);
        mValueFunc = func;
        DirtyFlag = (func != null);
    }

    public override Type GetObjectType()
    {
        return typeof(T);
    }

    public T GetValue()
    {
        if (DirtyFlag)
        {
            if (mValueFunc != null)
            {
                mValue = mValueFunc(mDependsOn);
            }
            
            DirtyFlag = false;
        }

        return mValue;
    }

    /// <summary>
    /// Uses the default equality comparer. An unequal value is cloned, so v must be non-null unless
    /// the current value is also null. When a value function exists, the next GetValue replaces the
    /// set value with the computed one.
    /// </summary>
    public void SetValue(T v)
    {
        if (!EqualityComparer<T>.Default.Equals(mValue, v))
        {
            mValue = (T)v.Clone();
            Dirty();
        }
    }

    public override void Dirty()
    {
        if (mValueFunc != null)
        {
            DirtyFlag = true;
        }

        base.Dirty();
    }

    /// <summary>
    /// Sets the flag before notifying, so a listener that reads GetValue gets a recomputed value
    /// when a value function exists.
    /// </summary>
    public override void ForceRebuild()
    {
        DirtyFlag = true;
        base.ForceRebuild();
    }
}
