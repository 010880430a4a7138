/*
 * Holds a lazily computed struct value in a dependency graph. GetValue runs the value function on
 * the dependency list only while the dirty flag is set, then clears the flag.
 */
using System;
using System.Collections.Generic;

public class DependencyStruct<T> : DependencyValue where T : struct
{
    public delegate T ValueFunc(List<DependencyValue> dependents);

    private T mValue;
    private ValueFunc mValueFunc;

    public DependencyStruct(List<DependencyValue> dependsOn, ValueFunc func, uint id)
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
    /// An unequal value is stored as a copy and marks the value dirty. When a value function
    /// exists, the next GetValue replaces it with the computed result.
    /// </summary>
    public void SetValue(T v)
    {
        if (!EqualityComparer<T>.Default.Equals(mValue, v))
        {
            mValue = v;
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
    /// Sets the flag before notifying, so a listener that reads GetValue gets a recomputed value.
    /// </summary>
    public override void ForceRebuild()
    {
        DirtyFlag = true;
        base.ForceRebuild();
    }
}
