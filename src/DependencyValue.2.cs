/*
 * Nodes of a dependency graph, where each node links both to the nodes it depends on and to the
 * nodes that depend on it. The constructor, AddDependsOn and RemoveDependsOn keep these two lists
 * mirrored. Dirty walks down through dependents, and ForceRebuild walks up through dependencies.
 * Subclasses such as DependencyStruct override these to hold and recompute values. ExampleUsage
 * builds two leaf values and a third that ExampleCalcDamage computes from them.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class DependencyValue
{
	/// <summary>
	/// A null dependsOn is stored as null. Otherwise the list passed in is kept by reference, not
	/// copied, and this node registers itself as a dependent of each entry.
	/// </summary>
	public DependencyValue(List<DependencyValue> dependsOn, uint id)
	{
		mDependsOn = dependsOn;
		mID = id;

		mDependents = new List<DependencyValue>();
		if (mDependsOn != null)
		{
			for (int i = 0; i < mDependsOn.Count; ++i)
			{
				mDependsOn[i].AddDependent(this);
			}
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
			if (mDirty != value)
			{
				mDirty = value;
			}
		}
	}

	public virtual Type GetObjectType()
	{
		return null;
	}

	private void AddDependent(DependencyValue dependent)
	{
		mDependents.Add(dependent);
	}

	private void RemoveDependent(DependencyValue dependent)
	{
		mDependents.Remove(dependent);
	}

	public void AddDependsOn(DependencyValue dependsOn)
	{
		mDependsOn.Add(dependsOn);
		dependsOn.AddDependent(this);
	}

	public void RemoveDependsOn(DependencyValue dependsOn)
	{
		// Undoes AddDependsOn in both directions, first removing the back-link from the other node
		// and then the forward link held here.
		dependsOn.RemoveDependent(this);
		mDependsOn.Remove(dependsOn);
	}

	/// <summary>
	/// The base version sets no flag of its own. It only forwards the call to every dependent, so a
	/// change reaches every node downstream.
	/// </summary>
	public virtual void Dirty()
	{
		for (int i = 0; i < mDependents.Count; ++i)
		{
			mDependents[i].Dirty();
		}
	}

	/// <summary>
	/// Mirror of Dirty: it walks toward the inputs instead of the outputs.
	/// </summary>
	public virtual void ForceRebuild()
	{
		if (mDependsOn != null)
		{
			for (int i = 0; i < mDependsOn.Count; ++i)
			{
				mDependsOn[i].ForceRebuild();
			}
		}
	}

	/// <summary>
	/// Returns -1 unless there are exactly two inputs with IDs 0 and 1. With input values 1 and 10
	/// it returns 10, and after the first input is set to 2 it returns 20.
	/// </summary>
	public double ExampleCalcDamage(List<DependencyValue> dependsOn)
	{
		double result = -1;

		if (dependsOn.Count == 2)
		{
			if ((dependsOn[0].mID != 0) || (dependsOn[1].mID != 1))
			{
				Logger.Error("Wrong IDs in dependency calculation");
			}
			else
			{
				DependencyStruct<double> ds0 = dependsOn[0] as DependencyStruct<double>;
				DependencyStruct<double> ds1 = dependsOn[1] as DependencyStruct<double>;

				result = ds0.GetValue() * ds1.GetValue();
			}
		}

		return result;
	}

	public void ExampleUsage()
	{
		DependencyStruct<double> ds0 = new DependencyStruct<double>(null, null, 0);
		DependencyStruct<double> ds1 = new DependencyStruct<double>(null, null, 1);

		ds0.SetValue(1);
		ds1.SetValue(10);

		DependencyStruct<double> ds2 = new DependencyStruct<double>(new List<DependencyValue>() { ds0, ds1 }, ExampleCalcDamage, 2);

		// this will call ExampleCalcDamage
		Logger.Info("This will call ExampleCalcDamage " + ds2.GetValue());
		// this wont call ExampleCalcDamage as it is now cached
		Logger.Info("This wont call ExampleCalcDamage as it is now cached" + ds2.GetValue());

		ds0.SetValue(2);

		// this will call ExampleCalcDamage as a depends on is dirty
		Logger.Info("This will call ExampleCalcDamage as a depends on is dirty" + ds2.GetValue());
		// this wont call ExampleCalcDamage as it is now cached
		Logger.Info("This wont call ExampleCalcDamage as it is now cached" + ds2.GetValue());
	}

	protected List<DependencyValue> mDependents;
	protected List<DependencyValue> mDependsOn;
	protected uint mID;
	private bool mDirty;
}
